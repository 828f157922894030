/*
 * A fixed-size, right-to-left dialog that shows report items as check boxes. The caller adds each
 * item with AddItem, shows the form, and after OK reads each choice back with IsItemChecked, using
 * the position at which the item was added. OK and Cancel set the dialog result, and Enter and
 * Escape press them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EtabsChecker
{
    // انتخاب موارد گزارش چاپی
    public class ReportOptionsForm : Form
    {
        readonly CheckedListBox list = new CheckedListBox();

        public ReportOptionsForm()
        {
            Text = "موارد گزارش";
            Font = new Font("Tahoma", 9F);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(460, 440);
            var label = new Label { Text = "مواردی که در گزارش چاپ شوند:", Dock = DockStyle.Top, Height = 30, Padding = new Padding(6, 8, 6, 0) };
            list.Dock = DockStyle.Fill;
            list.CheckOnClick = true;
            list.IntegralHeight = false;
            var ok = new Button { Text = "تأیید", DialogResult = DialogResult.OK, Size = new Size(100, 30) };
            var cancel = new Button { Text = "انصراف", DialogResult = DialogResult.Cancel, Size = new Size(100, 30) };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6) };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            // The fill-docked list goes in first. WinForms docks the last-added controls first, so
            // the label and button bar take the top and bottom edges and the list fills the space
            // between them.
            Controls.AddRange(new Control[] { list, buttons, label });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void AddItem(string text, bool isChecked) { list.Items.Add(text, isChecked); }

        public bool IsItemChecked(int index) { return list.GetItemChecked(index); }
    }
}
