using System.Windows.Forms;
using PmtAgentUtility.Properties;
using Xunit;

namespace PmtAgentUtility.Tests
{
    public class fm_PortTests
    {
        public fm_PortTests()
        {
            // Saved settings persist between tests, so they are reset and saved here. A later
            // Reload then shows only what the dialog itself saved.
            Settings.Default.Port = "";
            Settings.Default.Speed = 9600;
            Settings.Default.Timeout = 2000;
            Settings.Default.Save();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too and takes the first match; a missing name throws
            // IndexOutOfRangeException.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Shows the dialog and chooses the port (null: none, whatever was saved) and the speed.</summary>
        private static fm_Port Dialog(ECMInterface itf, string port, string speed)
        {
            fm_Port form = new fm_Port(itf);
            form.Show();
            Find<ComboBox>(form, "cb_port").SelectedItem = port;
            Find<ComboBox>(form, "cb_speed").SelectedItem = speed;
            return form;
        }

        [Fact]
        public void Ok_ProbesTheRegisterAndSavesTheSettings()
        {
            using (Link link = new Link().WithRegister())
            using (ECMInterface itf = new ECMInterface())
            using (fm_Port form = Dialog(itf, link.Port, "19200"))
            {
                Find<Button>(form, "bt_ConfigOk").PerformClick();
                // OK first asks the register for its description with command 21 (0x15).
                Assert.Equal("cmd=21 buf=0 err=0 data[0]=", link.Next());
                Settings.Default.Reload();
                Assert.Equal(link.Port, Settings.Default.Port);
                Assert.Equal(19200, Settings.Default.Speed);
            }
        }

        [Fact]
        public void Ok_OnAnOlderRegister_SetsTheSpeedTheOldWay()
        {
            using (Link link = new Link().WithRegister("--old"))
            using (ECMInterface itf = new ECMInterface())
            using (fm_Port form = Dialog(itf, link.Port, "19200"))
            {
                Find<Button>(form, "bt_ConfigOk").PerformClick();
                Assert.Equal("cmd=21 buf=0 err=36 data[0]=", link.Next());
                Assert.Equal("cmd=14 buf=13 err=0 data[1]=02", link.Next());
            }
        }

        [Fact]
        public void Ok_WithoutPort_KeepsTheDialogOpen()
        {
            using (Link link = new Link())
            using (ECMInterface itf = new ECMInterface())
            using (fm_Port form = Dialog(itf, null, "19200"))
            {
                Find<Button>(form, "bt_ConfigOk").PerformClick();
                // With no port chosen, the click neither closes the dialog nor connects, and the
                // chosen speed stays unsaved.
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.True(form.Visible);
                Assert.False(itf.IsConnected());
                Settings.Default.Reload();
                Assert.Equal(9600, Settings.Default.Speed);
            }
        }

        [Fact]
        public void Cancel_ClosesWithoutSaving()
        {
            using (Link link = new Link())
            using (ECMInterface itf = new ECMInterface())
            using (fm_Port form = Dialog(itf, link.Port, "19200"))
            {
                Find<Button>(form, "bt_ConfigNo").PerformClick();
                // Cancel hides the dialog without connecting, and the empty port from the
                // constructor stays the saved one.
                Assert.False(form.Visible);
                Assert.False(itf.IsConnected());
                Settings.Default.Reload();
                Assert.Equal("", Settings.Default.Port);
            }
            // An empty port list, or a saved port that is gone, must not hold the dialog open.
            using (ECMInterface itf = new ECMInterface())
            using (fm_Port form = Dialog(itf, null, "19200"))
            {
                Find<Button>(form, "bt_ConfigNo").PerformClick();
                Assert.False(form.Visible);
            }
        }
    }
}
