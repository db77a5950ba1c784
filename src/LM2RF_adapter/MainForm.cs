/*
 * Builds a three-column window in which a lens chosen by mount, focal length and aperture, or
 * picked from a filtered list, yields a model text that is sent over the serial port as one frame.
 * Selection changes cascade: the mount fills the focal lengths, focal length and aperture
 * regenerate the model and refill the list, and a list pick overwrites the model with the record's
 * name. Every visible text is re-read from the language singleton whenever it raises
 * LanguageChanged. Port messages and received bytes are marshalled onto the window's thread and
 * appended to the log.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace LM2RF_adapter
{
    /// <summary>
    /// The main window: a lens from LensCatalog.Shared gives the model name, which one UART writes
    /// to the adapter. Every text comes from LocalizationLanguage.Instance.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Passed to ConnectPort on every connect; the window offers no way to change it.
        /// </summary>
        private const int AdapterBaudRate = 115200;
        /// <summary>
        /// The only port object; the constructor routes its msg and read_callback to the log.
        /// </summary>
        private readonly UART uart = new UART();
        private readonly LocalizationLanguage language = LocalizationLanguage.Instance;
        private readonly LensCatalog catalog = LensCatalog.Shared;
        /// <summary>
        /// Column 0 holds labels, column 1 the stretching fields and column 2 an optional button,
        /// with one row for each AddRow call.
        /// </summary>
        private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3 };
        private readonly Label languageLabel = new Label(), portLabel = new Label(), mountLabel = new Label(),
            focalLengthLabel = new Label(), apertureLabel = new Label(), searchLabel = new Label(), modelLabel = new Label();
        /// <summary>
        /// Internal so tests can drive the controls and read their state directly.
        /// </summary>
        internal readonly Label nextStopsLabel = new Label();
        internal readonly ComboBox languageBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// DropDown rather than DropDownList, so a port that was not listed at start-up can be
        /// typed in.
        /// </summary>
        internal readonly ComboBox portBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
        internal readonly ComboBox mountBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ComboBox focalLengthBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ComboBox apertureBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly TextBox searchBox = new TextBox();
        internal readonly ListBox lensList = new ListBox { DisplayMember = "OfficialName", Height = 160 };
        internal readonly TextBox modelBox = new TextBox();
        internal readonly TextBox logBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 120 };
        internal readonly Button helpButton = new Button(), connectButton = new Button(), writeButton = new Button();

        /// <summary>
        /// The steps run in a fixed order: rows, item lists, handlers, then texts. The mount
        /// selection comes last because it starts the cascade that fills every later box.
        /// </summary>
        public MainForm()
        {
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddRow(languageLabel, languageBox, helpButton);
            AddRow(portLabel, portBox, connectButton);
            AddRow(mountLabel, mountBox, null);
            AddRow(focalLengthLabel, focalLengthBox, null);
            AddRow(apertureLabel, apertureBox, null);
            AddRow(searchLabel, searchBox, null);
            AddRow(null, lensList, null);
            AddRow(modelLabel, modelBox, writeButton);
            AddRow(null, nextStopsLabel, null);
            AddRow(null, logBox, null);
            Controls.Add(layout);
            ClientSize = new Size(640, 560);

            foreach (var available in language.AvailableLanguages) languageBox.Items.Add(available.Title);
            // Set before the SelectedIndexChanged handler is attached, so showing the saved
            // language does not call SetLanguage again.
            languageBox.SelectedIndex = language.GetCurrentLanguage();
            // The port list is read once here and never refreshed.
            portBox.Items.AddRange(UART.GetAllPorts().ToArray());
            mountBox.Items.AddRange(LensCatalog.MountOptions);

            // The box's item order must match AvailableLanguages, because its index is passed
            // straight on as the language number.
            languageBox.SelectedIndexChanged += (s, e) => language.SetLanguage((byte)languageBox.SelectedIndex);
            language.LanguageChanged += OnLanguageChanged;
            // The singleton outlives the window, so without this it would keep calling
            // ApplyLanguage on a disposed form.
            Disposed += (s, e) => language.LanguageChanged -= OnLanguageChanged;
            mountBox.SelectedIndexChanged += (s, e) => FillFocalLengths();
            // The model is set first, then the list; refilling the list does not touch the model
            // text.
            focalLengthBox.SelectedIndexChanged += (s, e) => { UpdateModel(); FillLensList(); };
            apertureBox.SelectedIndexChanged += (s, e) => { UpdateModel(); UpdateNextStops(); FillLensList(); };
            searchBox.TextChanged += (s, e) => FillLensList();
            lensList.SelectedIndexChanged += (s, e) =>
            {
                // The type check skips the null SelectedItem seen when nothing is chosen. A pick
                // replaces the generated model until the focal length or aperture changes again.
                if (lensList.SelectedItem is LensCatalogRecord record) modelBox.Text = record.OfficialName;
            };
            // Each language names its own help file, which is looked up beside the executable.
            helpButton.Click += (s, e) => Help.ShowHelp(this, Path.Combine(Application.StartupPath, language.HelpFileName()));
            connectButton.Click += OnConnectClick;
            writeButton.Click += OnWriteClick;
            // BeginInvoke needs the window handle, so these callbacks only work once the form has
            // been shown; the format arguments are ignored and no line break is added. Received
            // bytes are shown as hex pairs: 0x4F 0x4B becomes 4F-4B from BitConverter and then 4F
            // 4B.
            uart.msg = (text, args) => BeginInvoke(new Action(() => logBox.AppendText(text)));
            // read_callback runs on the serial port's thread where DataReceived calls Read().
            uart.read_callback = bytes => BeginInvoke(new Action(() =>
                logBox.AppendText(BitConverter.ToString(bytes).Replace('-', ' ') + Environment.NewLine)));
            // Type.GetType finds Mono.Runtime only when running on Mono; elsewhere the port's own
            // event drives reading.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono never raises SerialPort.DataReceived, so there the window calls Read() itself.
                var readTimer = new Timer { Interval = 100, Enabled = true };
                // The WinForms timer ticks on the UI thread every 100 ms and skips reading while
                // the port is closed.
                readTimer.Tick += (s, e) => { if (uart.IsOpen) uart.Read(); };
                // The timer belongs to the window and is disposed with it.
                Disposed += (s, e) => readTimer.Dispose();
            }
            FormClosing += OnFormClosing;

            // Runs before the mount is chosen, so the aperture box already holds its values when
            // the cascade first refills the list.
            ApplyLanguage();
            // Index 0 raises SelectedIndexChanged, which fills the focal lengths and selects the
            // first one, and that in turn fills the model and the lens list.
            mountBox.SelectedIndex = 0;
        }

        private void AddRow(Label label, Control field, Button button)
        {
            // RowCount++ yields the old count as this row's index, so the first call fills row 0
            // and the next call row 1.
            int row = layout.RowCount++;
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // A null label or button leaves that cell empty.
            if (label != null)
            {
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                layout.Controls.Add(label, 0, row);
            }
            // The field fills the percent column, so fields widen with the window while labels and
            // buttons keep their size.
            field.Dock = DockStyle.Fill;
            layout.Controls.Add(field, 1, row);
            if (button != null)
            {
                button.AutoSize = true;
                layout.Controls.Add(button, 2, row);
            }
        }

        /// <summary>
        /// The signature matches EventHandler&lt;string&gt;; the title argument goes unused because
        /// every text is re-read.
        /// </summary>
        private void OnLanguageChanged(object sender, string languageTitle)
        {
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            Text = language.WindowTitle();
            languageLabel.Text = language.LabelText("language");
            portLabel.Text = language.LabelText("port");
            mountLabel.Text = language.LensLabel("mount");
            focalLengthLabel.Text = language.LensLabel("focal_length");
            apertureLabel.Text = language.LensLabel("aperture");
            modelLabel.Text = language.LensLabel("model");
            searchLabel.Text = language.Placeholder("search");
            helpButton.Text = language.ButtonTitle("help");
            writeButton.Text = language.ButtonTitle("write");
            UpdateConnectButton();
            // The aperture is kept by its text. Every language gives the same aperture values, so
            // the same value stays selected after a switch.
            string aperture = apertureBox.Text;
            apertureBox.Items.Clear();
            apertureBox.Items.AddRange(language.GetApertureValues());
            // If the earlier text is not among the new values, IndexOf gives -1 and the box ends
            // with no selection.
            apertureBox.SelectedIndex = apertureBox.Items.IndexOf(aperture);
            // Called directly because setting the same index raises no SelectedIndexChanged, yet
            // the model and next-stops texts depend on the language. This also replaces a model
            // that was picked from the list.
            UpdateModel();
            UpdateNextStops();
        }

        private void FillFocalLengths()
        {
            focalLengthBox.Items.Clear();
            // Each mount text yields its own focal lengths; the tests show an unknown mount
            // falling back to every focal length in the catalogue.
            focalLengthBox.Items.AddRange(catalog.FocalLengthOptions(mountBox.Text).ToArray());
            // Selecting the first focal length fills the lens list through its own handler.
            if (focalLengthBox.Items.Count > 0) focalLengthBox.SelectedIndex = 0;
            else FillLensList();
        }

        private void FillLensList()
        {
            // The list is rebuilt from scratch each time, so any earlier pick is dropped.
            lensList.Items.Clear();
            // Passes the current text of all four filters; the tests show that a search text
            // matching nothing is ignored rather than emptying the list.
            lensList.Items.AddRange(catalog.MatchingRecords(mountBox.Text, focalLengthBox.Text, apertureBox.Text, searchBox.Text).ToArray());
        }

        private void UpdateModel()
        {
            // For example, 50 and 1.4 give an English model text ending in 50mm f/1.4.
            modelBox.Text = language.FormatLensModel(focalLengthBox.Text, apertureBox.Text);
        }

        private void UpdateNextStops()
        {
            // Null when the text holds no number, as when no aperture is selected; the label is
            // then blanked.
            double? aperture = LensCatalog.NumberIn(apertureBox.Text);
            // For example, 1.4 gives the stops 2, 2.8 and 4. The invariant culture keeps 2.8 from
            // being written with a comma under cultures that use one.
            nextStopsLabel.Text = aperture.HasValue
                ? language.LensLabel("next_stops", string.Join(", ", ApertureLadder.NextThreeStops(aperture.Value).Select(stop => stop.ToString(CultureInfo.InvariantCulture))))
                : string.Empty;
        }

        private void UpdateConnectButton()
        {
            // Called after every connect attempt and every language change, so the caption always
            // names the next action.
            connectButton.Text = language.ButtonTitle(uart.IsOpen ? "disconnect" : "connect");
        }

        private void OnConnectClick(object sender, EventArgs e)
        {
            // Checked first because ConnectPort on an already open port closes it and returns
            // false, as the UART tests show.
            if (uart.IsOpen)
            {
                uart.DisConnectPort();
            }
            else if (!uart.ConnectPort(AdapterBaudRate, portBox.Text))
            {
                // Shown only when opening fails; the button text is refreshed in every case.
                MessageBox.Show(this, language.Message("connect_failed", portBox.Text), language.AppName());
            }
            UpdateConnectButton();
        }

        private void OnWriteClick(object sender, EventArgs e)
        {
            string model = modelBox.Text;
            // An unconnected port is reported before an empty model.
            if (!uart.IsOpen)
            {
                MessageBox.Show(this, language.Message("not_connected"), language.AppName());
            }
            else if (model.Length == 0)
            {
                MessageBox.Show(this, language.Message("no_model"), language.AppName());
            }
            else
            {
                // The model text goes out as UTF-8, so a non-ASCII character takes more than one
                // byte, and Write_with_frame wraps the payload in its frame.
                uart.Write_with_frame(Encoding.UTF8.GetBytes(model));
                // Logged locally after the write call, whatever the adapter answers.
                logBox.AppendText(language.Message("written", model) + Environment.NewLine);
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Answering No cancels every kind of close; Yes lets the close go ahead after an open
            // port is shut.
            if (MessageBox.Show(this, language.AppConfirmExit(), language.AppName(), MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
            }
            else if (uart.IsOpen)
            {
                uart.DisConnectPort();
            }
        }
    }
}
