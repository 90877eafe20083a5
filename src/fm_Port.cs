using System;
using System.Windows.Forms;
using System.IO.Ports;
using PmtAgentUtility.Properties;

namespace PmtAgentUtility
{
    /// <summary>Параметры подключениия к ККМ</summary>
    public partial class fm_Port : Form
    {
        /// <summary>
        /// Port names are read once here, so ports attached later appear only when the form is
        /// created again.
        /// </summary>
        public fm_Port(ECMInterface pItf)
        {
            m_itf = pItf;

            m_ports = SerialPort.GetPortNames();

            InitializeComponent();
            cb_port.Items.AddRange(m_ports);
        }

        // ECMInterface
        private ECMInterface m_itf;

        private string[] m_ports;

        /// <summary>
        /// With bValidate set, selects the item whose text equals sel, or clears the selection if
        /// none matches. With bValidate false the selection is left as is.
        /// </summary>
        private void SelectCBIndexByValue(ComboBox cb, bool bValidate, bool bActive, string sel)
        {
            bool notFound;

            notFound = bValidate;
            if (bValidate)
            {
                for (int i = 0; i < cb.Items.Count; i++)
                {
                    if (cb.Items[i].ToString() == sel)
                    {
                        cb.SelectedIndex = i;
                        notFound = false;
                        break;
                    }
                }
            }
            cb.Enabled = bActive;
            if (notFound)
                cb.SelectedIndex = -1;
        }

        /// <summary>Отображение описания ККМ при загрузке</summary>
        private void Fm_Port_Load(object sender, EventArgs e)
        {
            ReadConfig_FR();
        }

        /// <summary>Закрытие окна по кнопке "Отмена"</summary>
        private void Bt_ConfigNo_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Закрытие окна: a field that fails validation (no port in the list, say) keeps the focus
        /// but does not keep the dialog open.
        /// </summary>
        private void Fm_Port_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = false;
        }

        /// <summary>Чтение настроек ККМ</summary>
        public void ReadConfig_FR()
        {
            SelectCBIndexByValue(cb_port, true, true, Settings.Default.Port);
            SelectCBIndexByValue(cb_speed, true, true, Settings.Default.Speed.ToString());
            txt_Timeout.Text = Settings.Default.Timeout.ToString();
        }

        /// <summary>
        /// Проверка введенных настроек ККМ 
        /// и запись их в настройки приложения, переоткрытие порта
        /// </summary>
        private void Bt_ConfigOk_Click(object sender, EventArgs e)
        {
            uint tout;

            if (this.cb_port.SelectedIndex == -1 || this.cb_speed.SelectedIndex == -1 ||
                !uint.TryParse(this.txt_Timeout.Text, out tout))
            {
                if (this.cb_port.SelectedIndex == -1)
                    this.cb_port.Select();
                else if (this.cb_speed.SelectedIndex == -1)
                    this.cb_speed.Select();
                else if (!uint.TryParse(this.txt_Timeout.Text, out tout))
                    this.txt_Timeout.Select();

                // The OK button carries DialogResult.OK; None keeps the dialog open so the focused
                // field can be corrected.
                DialogResult = DialogResult.None;
                return;
            }

            // Settings change in memory before the probe but are saved only if the probe raises no
            // exception.
            Settings.Default.Port = cb_port.Text;
            Settings.Default.Speed = Convert.ToInt32(cb_speed.Text);
            Settings.Default.Timeout = Convert.ToInt32(txt_Timeout.Text);

            // The probe blocks the UI thread for up to the timeout per command; disabling the form
            // stops a second click meanwhile.
            Enabled = false;
            ReadConfig_FR();
            try
            {
                m_itf.pr_NewProtocol = true;
                m_itf.RestartComPort();
                m_itf.Command_ActiveDevice(true);
                if (m_itf.pr_Error)
                {
                    // !!! Эта кодовая последовательность нужна только для нового драйвера
                    // Попытка нового протокола не удалась. Пробуем старый.
                    m_itf.RestartComPort();
                    m_itf.pr_NewProtocol = false;
                    // SendCommand sends ErrorCode in the frame header and the failed probe left it
                    // nonzero, so it is cleared first.
                    m_itf.ErrorCode = 0;
                    // The payload byte is the position in the speed list, e.g. 1 for 9600.
                    m_itf.SendCommand(1, 0x0E, 13, new byte[1] { (byte)cb_speed.SelectedIndex });
                    m_itf.RestartComPort();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(this, err.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Nothing was saved, so the dialog stays open rather than closing with OK.
                DialogResult = DialogResult.None;
                return;
            }
            finally
            {
                m_itf.PortIndex = cb_port.SelectedIndex;
                m_itf.ch_port = true;
                Enabled = true;
            }

            Settings.Default.Save();
        }

        private void txt_Timeout_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            uint tout;
            if (!uint.TryParse(this.txt_Timeout.Text, out tout))
                e.Cancel = true;
            // tout is 0 when parsing fails, so both non-numbers and zero cancel. MaxLength 6 keeps
            // the value within int range for the later Convert.ToInt32.
            if (tout <= 0)
                e.Cancel = true;
        }

        private void cb_port_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = cb_port.SelectedIndex < 0;
        }

        private void cb_speed_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = cb_speed.SelectedIndex < 0;
        }
    }
}
