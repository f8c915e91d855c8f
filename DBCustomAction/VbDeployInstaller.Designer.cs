using System.Data.SqlClient;
using System.Configuration.Install;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DBCustomAction
{
    public partial class VbDeployInstaller : global::System.Configuration.Install.Installer
    {
        private global::System.ComponentModel.IContainer components;
        private global::System.Data.SqlClient.SqlConnection masterConnection;
    }
}
