/*
 * Program entry point: when no device config has been loaded, it runs a Databank settlement, reads
 * the stored key and loads the config for that key into Api.config. It then shows the hidden
 * Listener form modally, which keeps the process alive while the HTTP service runs.
 */
using Newtonsoft.Json;
using System.Windows.Forms;

namespace Calneria.Local
{
    class Program
    {
        static void Main(string[] args)
        {
            if (Api.config == null || Api.config.isEmpty())
            {
                Databank.Settlement();
                var res = JsonConvert.DeserializeObject<MyResult>(Api.GetKey());
                // The key comes back as JSON from Api.GetKey, and its data field is the key used
                // to fetch the config.
                var resConfig = Api.GetConfig(res.Data.ToString());
                if (resConfig != null && resConfig.status && resConfig.Data != null)
                    Api.config = JsonConvert.DeserializeObject<MyConfig>(resConfig.Data.ToString());

            }

            var f = new Listener
            {
                ShowInTaskbar = false,
                ControlBox = false,
                StartPosition = FormStartPosition.Manual,
                Location = new System.Drawing.Point(0,0),
                Text = "Local Service",
                ShowIcon = false,

                WindowState = FormWindowState.Minimized
            };





            // ShowDialog blocks here and runs the form's message loop; the listener's background
            // thread ends together with the process.
            f.ShowDialog();
        }
    }
}
