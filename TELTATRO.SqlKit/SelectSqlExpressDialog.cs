/*
 * Finds the local SQL Server Express instances and asks the user to pick one only when more than
 * one exists. StartSqlExpress counts the Express instances: with none it returns null, and with
 * one it returns that instance without showing anything. Otherwise it opens this dialog, whose
 * constructor queries the instances again and fills the combo with the Express ones.
 * OnValidateInput stores the picked item, which StartSqlExpress reads through SelectedSqlInfo
 * after OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;


namespace TELTATRO.SqlKit
{
    /// <summary>
    /// Lists only local Express instances.
    /// </summary>
    public class SelectSqlExpressDialog : Dialog
    {
        /// <summary>
        /// Holds the default value until OnValidateInput runs, so it is meaningful only after OK.
        /// </summary>
        private SqlServerSystemInfo mSelectedSqlInfo;

        private IContainer components;
        private ToolTip toolTip1;
        private Button mCancel;
        private Button mOK;
        private Label label1;
        private ComboBox mServers;

        public SqlServerSystemInfo SelectedSqlInfo {
            get {
                return mSelectedSqlInfo;
            }
        }

        public SelectSqlExpressDialog() : base()
        {
            InitializeComponent();
            HelpSystemCSHID = "CSHIDXXX";

            IList<SqlServerSystemInfo> instances = SqlHelpers.GetSqlServerLocalInstances();

            // Uses the same Express test as StartSqlExpress, so the combo lists the kind of
            // instances that were counted.
            foreach (SqlServerSystemInfo ssi in instances)
            {
                if (ssi.Edition == SqlServerSystemInfo.SqlServerEditions.Express)
                {
                    // The item object is the SqlServerSystemInfo and the shown text its name;
                    // OnValidateInput casts it back.
                    AddList(mServers, ssi, ssi.ServerName);
                }
            }
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            mCancel.Text = SharedStrings.DialogCancel;
            mOK.Text = SharedStrings.DialogOK;

            label1.Text = Localizer.Get(5, "SQL Server");
            Text = Localizer.Get(6, "Select SQL Server");
        }

        /// <summary>
        /// Returns null when there is no Express instance and the single instance when there is
        /// one. With more than one, it returns the instance chosen in the dialog, or null when it is cancelled.
        /// </summary>
        public static SqlServerSystemInfo? StartSqlExpress(Control refControl)
        {
            IList<SqlServerSystemInfo> instances = SqlHelpers.GetSqlServerLocalInstances();

            SqlServerSystemInfo? ssiFirst = null;
            // Example: instances Express A, Standard B and Express C give ssiFirst = A and
            // expressCount = 2, so the dialog is shown; with only A, A is returned directly.
            int expressCount = 0;

            foreach (SqlServerSystemInfo ssi in instances)
            {
                if (ssi.Edition == SqlServerSystemInfo.SqlServerEditions.Express)
                {
                    if (ssiFirst == null)
                    {
                        ssiFirst = ssi;
                    }
                    expressCount++;
                }
            }

            // With zero or one Express instance no dialog appears, and ssiFirst is null or that
            // single instance.
            if (expressCount > 1)
            {
                using (SelectSqlExpressDialog dlg = new SelectSqlExpressDialog())
                {
                    // Cancelled, there is no selection.
                    ssiFirst = dlg.ShowDialog(refControl) == DialogResult.OK ? dlg.SelectedSqlInfo : (SqlServerSystemInfo?)null;
                }
            }

            return ssiFirst;
        }


        protected override void OnAcceptInput(EventArgs e)
        {
            base.OnAcceptInput(e);
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            // The base validation runs first, then the selection is captured for SelectedSqlInfo.
            base.OnValidateInput(e);
            // Items are added as SqlServerSystemInfo, so the cast relies on a list item being
            // selected.
            mSelectedSqlInfo = (SqlServerSystemInfo)GetControl(mServers);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns toolTip1, so disposing it releases the tooltip.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.mCancel = new Button();
            this.mOK = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.mServers = new ComboBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // mCancel
            // 
            this.mCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mCancel.DialogResult = DialogResult.Cancel;
            this.mCancel.Location = new Point(252, 94);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new Size(75, 23);
            this.mCancel.TabIndex = 101;
            this.mCancel.Text = "Cancel";
            // 
            // mOK
            // 
            this.mOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mOK.DialogResult = DialogResult.OK;
            this.mOK.Location = new Point(168, 94);
            this.mOK.Name = "mOK";
            this.mOK.Size = new Size(78, 23);
            this.mOK.TabIndex = 100;
            this.mOK.Text = "OK";
            // 
            // mServers
            // 
            this.mServers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mServers.FormattingEnabled = true;
            this.mServers.Location = new Point(12, 25);
            this.mServers.Name = "mServers";
            this.mServers.Size = new Size(315, 21);
            this.mServers.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(62, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "SQL Server";
            // 
            // SelectSqlExpressDialog
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.mCancel;
            this.MinimumSize = new Size(190, 129);
            this.ClientSize = new Size(339, 129);
            this.Controls.Add(this.mServers);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(347, 163);
            this.MinimizeBox = false;
            this.Name = "SelectSqlExpressDialog";
            this.Text = "Select SQL Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
