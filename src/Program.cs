using System;
using System.Windows.Forms;

namespace PmtAgentUtility
{
    static class Program
    {
        /// <summary>Главная точка входа: окно настроек соединения с ККМ</summary>
        [STAThread]
        static void Main()
        {
            using (ECMInterface itf = new ECMInterface())
                Application.Run(new fm_Port(itf));
        }
    }
}
