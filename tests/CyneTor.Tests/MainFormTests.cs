/*
 * Drives the main window through its internal controls. The tests cover a selection cascade with a
 * language switch, a round trip of bytes over a connected port pair, and the presence of each
 * language's help file. The base class puts the saved language back after each test. The serial
 * test needs two linked ports named by environment variables.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LM2RF_adapter;
using Xunit;

namespace CyneTor.Tests
{
    public class MainFormTests : SavedLanguageTest
    {
        [Fact]
        public void Leica_M_at_50mm_lists_the_group_and_the_window_follows_the_language()
        {
            using (var form = new MainForm())
            {
                // Index 2 gives the English texts asserted below.
                form.languageBox.SelectedIndex = 2;
                form.mountBox.SelectedItem = "Leica M";
                form.focalLengthBox.SelectedItem = "50";
                form.apertureBox.SelectedItem = "1.4";

                // The expected lenses are built straight from the records, and both sides are
                // sorted by name, so this checks membership only, not list order.
                var expected = LensCatalog.Shared.Records
                    .Where(r => LensCatalog.CategoriesInMount("Leica M").Contains(r.Category) && r.FocalLengthValue == 50);
                Assert.Equal(expected.OrderBy(r => r.OfficialName), form.lensList.Items.Cast<LensCatalogRecord>().OrderBy(r => r.OfficialName));
                Assert.Equal("Leica 50mm f/1.4", form.modelBox.Text);
                // The 1.4 aperture yields the next three stops through UpdateNextStops.
                Assert.Equal("Next stops: 2, 2.8, 4", form.nextStopsLabel.Text);

                // The second listed record replaces the generated model text.
                form.lensList.SelectedIndex = 1;
                Assert.Equal("TTArtisan 50mm f/1.4 ASPH", form.modelBox.Text);

                // Switching to index 4 retitles the window through LanguageChanged.
                form.languageBox.SelectedIndex = 4;
                Assert.Equal("CyneTor – Objektivadapter beschreiben", form.Text);
                Assert.Equal("Verbinden", form.connectButton.Text);
            }
        }

        [Fact]
        public void Connect_shows_the_bytes_the_device_sends_in_the_log()
        {
            using (var form = new MainForm())
            using (var device = new SerialPort(Environment.GetEnvironmentVariable("DEVICE_PORT")))
            {
                form.languageBox.SelectedIndex = 2;
                // Showing the form creates its handle, which the BeginInvoke calls in the port
                // callbacks need.
                form.Show();
                device.Open();
                form.portBox.Text = Environment.GetEnvironmentVariable("ADAPTER_PORT");
                form.connectButton.PerformClick();
                device.Write(new byte[] { 0x4F, 0x4B }, 0, 2);
                // Up to 100 rounds of 20 ms, about two seconds; DoEvents runs the queued
                // BeginInvoke calls that append to the log.
                for (int tries = 0; !form.logBox.Text.Contains("4F 4B") && tries < 100; tries++)
                {
                    Thread.Sleep(20);
                    Application.DoEvents();
                }
                Assert.Contains("4F 4B", form.logBox.Text);
                // The second click closes the port and resets the caption.
                form.connectButton.PerformClick();
                Assert.Equal("Connect", form.connectButton.Text);
            }
        }

        [Fact]
        public void The_help_page_of_every_language_is_in_the_build_output()
        {
            // The help files must be copied next to the test assembly, each marked with its own
            // language code.
            string output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var available in language.AvailableLanguages)
                Assert.Contains("lang=\"" + available.Code + "\"", File.ReadAllText(Path.Combine(output, available.HelpFile)));
        }
    }
}
