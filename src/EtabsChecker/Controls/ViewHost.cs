using System.Drawing;
using System.Windows.Forms;

namespace EtabsChecker
{
    // TabControl بدون سربرگ؛ صفحه‌ها با منوی پهلویی و نوار دکمه‌ها (AddSegments) عوض می‌شوند
    public class ViewHost : TabControl
    {
        public ViewHost()
        {
            Appearance = TabAppearance.FlatButtons;
            SizeMode = TabSizeMode.Fixed;
            ItemSize = new Size(0, 1);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x1328 && !DesignMode) { m.Result = (System.IntPtr)1; return; }   // TCM_ADJUSTRECT
            base.WndProc(ref m);
        }
    }
}
