using System.Drawing;

namespace EtabsChecker
{
    // یک بخش گزارش: 0 عنوان، 1 سرفصل، 2 زیرعنوان، 3 توضیح، 4 جدول، 5 صفحه جدید
    public class ReportBlock
    {
        public int Kind;
        public string Text;
        public Result Data;

        public ReportBlock(int kind, string text, Result data) { Kind = kind; Text = text; Data = data; }
    }

    // یک جزء چیده‌شده در صفحه (بر حسب point)
    public class PrintItem
    {
        public RectangleF Rect;
        public string Text;
        public Font Font;
        public Color Fore = Color.Black;
        public StringFormat Format;
        public bool HasBack;
        public Color Back;
        public bool Border;
        public bool Inset;
    }
}
