using System.Windows.Forms;
using System.IO.Ports;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Drawing.Text;

namespace eqCOMM
{
}
