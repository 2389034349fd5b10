using System;
using System.Globalization;
using System.Windows.Forms;
using VideoOS.Configuration;

namespace VideoOS.LPR.Server.TrayController
{
	/// <summary>
	/// <para>AboutBox</para>
	/// <para>
	/// Shows the product name, version and copyright.
	/// </para>
	/// </summary>
	public partial class AboutBox : Form
    {
        /// <summary>
        /// The constructor only lays out the controls. Init must be called afterwards to fill in
        /// the texts.
        /// </summary>
        public AboutBox()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Initialize the caption, version and copyright texts of the form.
		/// </summary>
		public void Init()
        {
			// AboutBoxCaption is a format string whose {0} receives the short product name.
			this.Text = String.Format(CultureInfo.CurrentCulture, Resources.Strings.AboutBoxCaption, ProductInfo.ShortProductName);

			// Calc product version 1.0.0.c to 1.0.c.0
			string revision;

			int revisionNumber;
			// Remember to support values up to 26 for Alphabet revision
			if (int.TryParse(ProductInfo.Revision, NumberStyles.Integer, CultureInfo.InvariantCulture, out revisionNumber) && revisionNumber <= 26)
			{
				// Revision 1 maps to 'a' and 26 maps to 'z'.
				revision = ((char)('a' + revisionNumber - 1)).ToString();
			}
			else
			{
				// A non-numeric revision, or one above 26, is shown unchanged.
				revision = ProductInfo.Revision;
			}

            // Now, do the version concat using the installed UI culture
            // The revision letter follows Minor directly and the build goes in parentheses. For
            // example, Major "1", Minor "0", Revision "1" and Build "428" give "1.0a (428)".
            string version = string.Format(
                CultureInfo.InstalledUICulture,
                "{0}.{1}{2} ({3})",
				ProductInfo.Major,												// = Major
				ProductInfo.Minor,												// = Minor
                revision,
				ProductInfo.Build);												// = Build

    		this.version.Text = "Calbevia XProtect LPR " + version;

			this.copyright.Text = ProductInfo.Copyright;
		}

		private void ok_Click(object sender, EventArgs e)
        {
            this.Close();
        }
	}
}
