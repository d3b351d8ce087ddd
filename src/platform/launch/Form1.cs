using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

namespace platform.launch
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Creates the designer-generated controls for the form.
            InitializeComponent();
        }
    }
}
