using System.Windows.Forms;

namespace EvlaRen.WinForm.Forms
{
    /// <summary>
    /// A user control that talks to the user through message boxes.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        public DialogResult ShowMessageBox(string text)
        {
            return this.ShowMessageBox(text, string.Empty, MessageBoxButtons.OK);
        }

        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(this, text, caption, buttons);
        }
    }

    /// <summary>
    /// A settings page that a host program shows.
    /// </summary>
    public interface ISettingForm
    {
        bool SubjectEditable { get; set; }
        bool Confirm();
        bool Cancel();
    }

    /// <summary>
    /// Picks the encoding of a mail.
    /// </summary>
    public class UIEncoding : UserControl
    {
        private readonly ComboBox cmbEncoding = new ComboBox();

        public UIEncoding()
        {
            this.cmbEncoding.Name = "cmbEncoding";
            this.cmbEncoding.Dock = DockStyle.Fill;
            this.cmbEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbEncoding.Items.AddRange(new object[] { "utf-8", "iso-2022-jp", "shift_jis", "euc-jp", "big5", "gb2312", "iso-8859-1" });
            this.cmbEncoding.SelectedIndex = 0;
            this.Controls.Add(this.cmbEncoding);
        }

        /// <summary>
        /// The chosen encoding's name, as Encoding.GetEncoding takes it.
        /// </summary>
        public string SelectedEncoding
        {
            get { return (string)this.cmbEncoding.SelectedItem; }
        }
    }
}
