/*
 * Read-only dialog that lists measurement info lines, one per text line. It restores its saved
 * layout on load and saves it on close. The list comes from the two-argument constructor; the
 * parameterless one leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using ILVSLib;

namespace cyreLor
{
    public partial class MsrmntInfoFrm : ilFormDialog
    {
        private List<string> m_Info;

        public MsrmntInfoFrm()
        {
            InitializeComponent();
        }

        public MsrmntInfoFrm(System.Guid operationId, List<string> info)
            : base(operationId)
        {
            InitializeComponent();

            m_Info = info;
        }

        private void MsrmntInfoFrm_Load(object sender, EventArgs e)
        {
            // Restore layout
            ilLIB.RestoreControlLayout(this, "Obletix");

            //Set default button
            AdjustStandardButtonsPositions(true);
            PrepareControls(null, null, null);
            meInfo.Text = "";
            // Each line gets a CRLF, so the text also ends with a line break.
            foreach (var l in m_Info)
            {
                meInfo.Text += l + "\r\n";
            }
        }

        private void MsrmntInfoFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Save layout
            ilLIB.SaveControlLayout(this, "Obletix", null);
        }

    }
}
