using System.Windows.Forms;
using Act.UI;

namespace PrimaryContactTool.ActPlugin
{
    public class UpdateCompanyForm : Form
    {
        public ActApplication _actApp;
    }
}
