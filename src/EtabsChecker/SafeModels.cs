/*
 * Plain data holders: SafeArea holds a name, an opening flag and separate X and Y coordinate
 * lists; ColumnPoint holds a label, a point, coordinates, a set of names and a source.
 */
using System.Collections.Generic;

namespace EtabsChecker
{
    public class SafeArea
    {
        public string Name;
        public bool Opening;
        public List<double> Xs = new List<double>();
        public List<double> Ys = new List<double>();
    }

    public class ColumnPoint
    {
        public string Label;
        public string Point;
        public double X, Y;
        public HashSet<string> Names = new HashSet<string>();
        public string Source = "";
    }
}
