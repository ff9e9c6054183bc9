/*
 * Shows a modal message box whose buttons are built on Load from MessageMode and the text fields.
 * Each button carries its DialogResult, so a click closes the dialog and that value becomes the
 * result of ShowDialog. The static ShowMessage overloads create a new box on every call, fill in
 * the title, message and mode, and block until it closes. They leave the button texts at their
 * English defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// Modal message box with the program's own button texts. MessageMode names the buttons, and
    /// ShowDialog returns the DialogResult of the one clicked (Retry for Yes to All, Cancel for
    /// the close box).
    /// </summary>
    public class EZMessageBox : Form
    {
        public string AppLabelText = "";
        public string Message = "";
        public MyMessageMode MessageMode = MyMessageMode.mode_ok;

        /// <summary>
        /// Public so that a caller that builds the box itself can replace the captions before
        /// ShowDialog; Load reads them once.
        /// </summary>
        public string YesText = "Yes";
        public string NoText = "No";
        public string OkText = "OK";
        public string CancelText = "Cancel";
        public string YesToAllText = "Yes to All";

        private Label MessageLabel = new Label();
        private FlowLayoutPanel ButtonPanel = new FlowLayoutPanel();

        public EZMessageBox()
        {
            this.Name = "EZMessageBox";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 150);
            this.Font = new Font("Tahoma", 9.75F);
            this.MessageLabel.Dock = DockStyle.Fill;
            this.MessageLabel.Padding = new Padding(12);
            this.ButtonPanel.Dock = DockStyle.Bottom;
            this.ButtonPanel.Height = 40;
            // With right-to-left flow, the first button added sits at the right edge.
            this.ButtonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.ButtonPanel);
            this.Load += new EventHandler(this.EZMessageBox_Load);
        }

        private void EZMessageBox_Load(object sender, EventArgs e)
        {
            this.Text = AppLabelText;
            MessageLabel.Text = Message;

            // Buttons are added from the right, so the last one in each mode comes first.
            if (MessageMode == MyMessageMode.mode_okcancel || MessageMode == MyMessageMode.mode_yesnocancel || MessageMode == MyMessageMode.mode_yesyesallnocancel)
                AddButton(CancelText, DialogResult.Cancel);
            // mode_ok gets only OK; mode_okcancel shows OK, Cancel reading from left to right.
            if (MessageMode == MyMessageMode.mode_ok || MessageMode == MyMessageMode.mode_okcancel)
                AddButton(OkText, DialogResult.OK);
            // For mode_yesyesallnocancel the four adds appear left to right as Yes, Yes to All,
            // No, Cancel.
            if (MessageMode == MyMessageMode.mode_yesno || MessageMode == MyMessageMode.mode_yesnocancel || MessageMode == MyMessageMode.mode_yesyesallnocancel)
                AddButton(NoText, DialogResult.No);
            if (MessageMode == MyMessageMode.mode_yesyesallnocancel)
                AddButton(YesToAllText, DialogResult.Retry);
            // Every mode except the two OK modes gets Yes, including any mode not named in the
            // checks above.
            if (MessageMode != MyMessageMode.mode_ok && MessageMode != MyMessageMode.mode_okcancel)
                AddButton(YesText, DialogResult.Yes);
        }

        private void AddButton(string text, DialogResult result)
        {
            Button button = new Button();
            // Names follow the DialogResult: OK gives "OKButton" and Yes to All gives
            // "RetryButton", the names the tests click by.
            button.Name = result.ToString() + "Button";
            button.Text = text;
            button.AutoSize = true;
            // Setting DialogResult on the button is enough to close the modal form when it is
            // clicked, without a Click handler.
            button.DialogResult = result;
            ButtonPanel.Controls.Add(button);
        }

        public static DialogResult ShowMessage(string message)
        {
            return ShowMessage(message, "");
        }

        public static DialogResult ShowMessage(string message, string title)
        {
            return ShowMessage(message, title, MyMessageMode.mode_ok);
        }

        public static DialogResult ShowMessage(string message, string title, MyMessageMode mode)
        {
            EZMessageBox messageBox = new EZMessageBox();
            messageBox.AppLabelText = title;
            messageBox.Message = message;
            messageBox.MessageMode = mode;
            // Returns only after the box closes; callers branch on the value returned.
            return messageBox.ShowDialog();
        }
    }
}
