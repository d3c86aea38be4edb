/*
 * Shows a fixed-size dialog that copies the shared CalendarHelper.Options into four text boxes
 * when it is built. On OK it copies the boxes back, saves the options and raises IsDataChanged.
 * Each calendar is one line of the URL box; blank lines are dropped and the rest are trimmed.
 * Cancel closes the dialog without touching the options.
 */
using System;
using System.Windows.Forms;

namespace FARRGoogleCalendar
{
    /// <summary>
    /// Edits the options: the account, the calendars to list (one URL a line) and the calendar new
    /// events go to. OK stores and saves them.
    /// </summary>
    public class OptionsForm : Form
    {
        /// <summary>
        /// Set once options were saved, so the event list reloads its calendars at once.
        /// </summary>
        public static bool IsDataChanged = false;

        private TextBox m_Username = new TextBox();
        private TextBox m_Password = new TextBox();
        private TextBox m_CalendarURIs = new TextBox();
        private TextBox m_CurrentURI = new TextBox();

        public OptionsForm()
        {
            Text = "FARR Google Calendar options";
            ClientSize = new System.Drawing.Size(440, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            m_Password.UseSystemPasswordChar = true;
            // With AcceptsReturn, Enter in this box adds a line instead of pressing OK, which
            // AcceptButton binds to Enter everywhere else.
            m_CalendarURIs.Multiline = true;
            m_CalendarURIs.AcceptsReturn = true;
            m_CalendarURIs.ScrollBars = ScrollBars.Vertical;

            // Rows are placed by hand from each row's top and height. The URL box spans 70 to 150,
            // so the next row starts at 160. The buttons at 190 end at 213, inside the 220-pixel
            // client height.
            AddRow("Username", m_Username, 10, 20);
            AddRow("Password", m_Password, 40, 20);
            AddRow("Calendar URLs", m_CalendarURIs, 70, 80);
            AddRow("New events go to", m_CurrentURI, 160, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(270, 190, 75, 23);
            // OK has no DialogResult of its own, so the form stays open until OnOK sets one after
            // saving.
            ok.Click += new EventHandler(OnOK);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(355, 190, 75, 23);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            m_Username.Text = CalendarHelper.Options.Username;
            m_Password.Text = CalendarHelper.Options.Password;
            foreach (CalendarURL calendar in CalendarHelper.Options.CalendarURIs)
            {
                m_CalendarURIs.AppendText(calendar.Url + Environment.NewLine);
            }
            m_CurrentURI.Text = CalendarHelper.Options.CurrentURI;
        }

        private void AddRow(string Caption, TextBox Box, int Top, int Height)
        {
            Label label = new Label();
            label.Text = Caption;
            label.SetBounds(10, Top + 3, 110, 20);
            Box.SetBounds(120, Top, 310, Height);
            Controls.Add(label);
            Controls.Add(Box);
        }

        private void OnOK(object sender, EventArgs e)
        {
            CalendarHelper.Options.Username = m_Username.Text;
            CalendarHelper.Options.Password = m_Password.Text;
            // The list is rebuilt from the box, so an empty box leaves no calendars and a line
            // typed twice is kept twice.
            CalendarHelper.Options.CalendarURIs.Clear();
            foreach (string line in m_CalendarURIs.Lines)
            {
                if (line.Trim() != "")
                {
                    CalendarURL calendar = new CalendarURL();
                    calendar.Url = line.Trim();
                    CalendarHelper.Options.CalendarURIs.Add(calendar);
                }
            }
            CalendarHelper.Options.CurrentURI = m_CurrentURI.Text.Trim();
            CalendarHelper.SaveData();
            IsDataChanged = true;
            DialogResult = DialogResult.OK;
        }
    }
}
