/*
 * Shows a SQL Server and database picker and returns the choice through ServerName and Database.
 * When the dialog becomes visible, the server combo is filled with the enumerated servers, each
 * item holding a SqlServerInfo shown by its name, and the user can also type a name. Any change to
 * the server text clears the database combo. Opening the database dropdown runs
 * RefreshDatabaseList, which connects to the chosen server in a background job under a blocking
 * progress dialog. It then fills the combo with the returned names that pass the optional wildcard
 * DatabaseFilter, and OK is enabled only while both combos hold text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Text.RegularExpressions;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;


namespace TELTATRO.SqlKit
{
    /// <summary>
    /// Lets the user pick or type a SQL Server and then one of its databases. The database list is
    /// fetched only when its dropdown opens.
    /// </summary>
    public class SelectServerDatabaseDialog : Dialog
    {
        /// <summary>
        /// Null keeps the localized default note; OnDialogInit reads this once, so it must be set
        /// before the dialog is shown.
        /// </summary>
        private string mNoteText;
        /// <summary>
        /// Wildcard pattern handed to StringHelpers.GetRegexFromWildcard; null means no filtering.
        /// </summary>
        private string mDatabaseFilter;

        /// <summary>
        /// Stays null until AssureDatabaseFilterRegex runs during the first filtered refresh.
        /// </summary>
        private Regex mDatabaseFilterRegex;

        private IContainer components;
        private ToolTip toolTip1;
        private Button mCancel;
        private Button mOK;
        private Label label1;
        private ComboBox mServers;
        private Label label2;
        private ComboBox mDatabases;
        private Label mNote;

        /// <summary>
        /// Returns null when nothing is selected or the typed text is empty. Typed text becomes a
        /// SqlServerInfo whose location is derived from the name.
        /// </summary>
        public string ServerName {
            get {
                string r = null;
                SqlServerInfo? serverInfo = GetSelectedSqlServerInfo();
                if (serverInfo.HasValue)
                {
                    // Typed and picked servers both end up here, because GetSelectedSqlServerInfo
                    // turns typed text into a SqlServerInfo.
                    r = serverInfo.Value.ServerName;
                }
                return r;
            }
        }

        /// <summary>
        /// Database items are added as plain strings, so a picked value casts to string just as
        /// typed text does.
        /// </summary>
        public string Database {
            get {
                return (string)GetControl(mDatabases);
            }
        }

        public string NoteText {
            get {
                return mNoteText;
            }
            set {
                mNoteText = value;
            }
        }

        public string DatabaseFilter {
            get {
                return mDatabaseFilter;
            }
            set {
                mDatabaseFilter = value;
            }
        }

        /// <summary>
        /// Built from DatabaseFilter on first use and then cached, so DatabaseFilter is read only
        /// at that moment.
        /// </summary>
        private Regex DatabaseFilterRegex {
            get {
                return mDatabaseFilterRegex;
            }
            set {
                mDatabaseFilterRegex = value;
            }
        }


        public SelectServerDatabaseDialog() : base()
        {
            InitializeComponent();
            // Sets the help topic used for this dialog by the Dialog base.
            HelpSystemCSHID = "Select_SQL_Server_and_Database_Dialog";
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            mCancel.Text = SharedStrings.DialogCancel;
            mOK.Text = SharedStrings.DialogOK;

            label1.Text = Localizer.Get(12, "SQL Server:");
            label2.Text = Localizer.Get(13, "Database:");
            mNote.Text = Localizer.Get(14, "Please select a SQL Server and a database from the dropdowns below.");
            Text = Localizer.Get(15, "Select SQL Server and Database");
        }

        protected override void OnDialogInit(EventArgs e)
        {
            // Any non-null NoteText replaces the default note, including an empty string.
            if (NoteText != null)
            {
                mNote.Text = NoteText;
            }

            // The list is refetched on every open, so it always matches the server chosen at that
            // moment.
            mDatabases.DropDown += new EventHandler(mDatabases_DropDown);

            // The handler is attached before the base init runs, so the hookup is in place before
            // any base processing in OnDialogInit.
            base.OnDialogInit(e);
        }

        private void mDatabases_DropDown(object sender, EventArgs e)
        {
            RefreshDatabaseList();
        }
        
        protected override void OnTextChanged(Control c)
        {
            // Clearing here keeps a database from the previous server from staying selectable.
            if (c == mServers)
            {
                ClearList(mDatabases);
            }

            base.OnTextChanged(c);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            // Starts empty so that, when enumeration throws, the loop below adds nothing and the
            // combo stays free for typing.
            List<SqlServerInfo> serverList = new List<SqlServerInfo>();
            try
            {
                // Only NotImplementedException is caught here; any other exception from the
                // enumeration leaves this method.
                serverList = ServerRawSqlWrapper.GetAllSqlServers();
            }
            catch (NotImplementedException ex)
            {
                // Mono's SqlDataSourceEnumerator is not implemented: a server can still be typed.
                UA.ReportException(Localizer.Get(16, "The list of SQL Servers is not available: ") + ex.Message);
            }

            foreach (SqlServerInfo si in serverList)
            {
                // The item object is the SqlServerInfo and the shown text its name;
                // GetSelectedSqlServerInfo casts the object back.
                AddList(mServers, si, si.ServerName);
            }

            base.OnDialogVisible(e);
        }


        protected override void OnAcceptInput(EventArgs e)
        {
            base.OnAcceptInput(e);
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateInput(e);
        }

        protected override void OnSelectedIndexChanged(Control c)
        {
            base.OnSelectedIndexChanged(c);
        }

        protected override void OnTextEditingEnded(Control c)
        {
            base.OnTextEditingEnded(c);
        }

        protected override void OnUpdateUI(Control c)
        {
            // Both texts must be non-empty, and the database text may be typed rather than picked
            // from the list.
            mOK.Enabled = ((!String.IsNullOrEmpty(mServers.Text)) && (!String.IsNullOrEmpty(mDatabases.Text)));

            base.OnUpdateUI(c);
        }


        /// <summary>
        /// Called only after a non-null DatabaseFilter check, so the wildcard builder always
        /// receives a pattern, and it builds the regex at most once.
        /// </summary>
        private void AssureDatabaseFilterRegex()
        {
            if (DatabaseFilterRegex == null)
            {
                DatabaseFilterRegex = StringHelpers.GetRegexFromWildcard(DatabaseFilter);
            }
        }

        /// <summary>
        /// The combo value is either a SqlServerInfo added by AddList or the raw typed string. An
        /// empty string yields null.
        /// </summary>
        private SqlServerInfo? GetSelectedSqlServerInfo()
        {
            SqlServerInfo? r = null;
            object serverSelection = GetControl(mServers);
            if (serverSelection != null)
            {
                if (serverSelection is string)
                {
                    if ((string)serverSelection != string.Empty)
                    {
                        r = new SqlServerInfo((string)serverSelection);
                    }
                }
                else
                {
                    // Any non-string value is taken to be a SqlServerInfo, the only object type
                    // AddList puts into mServers.
                    r = (SqlServerInfo)serverSelection;
                }
            }
            return r;
        }

        /// <summary>
        /// The progress dialog blocks until the background job ends. The job only assigns
        /// databases, which is read here after Run returns.
        /// </summary>
        private void RefreshDatabaseList()
        {
            SqlServerInfo? serverInfo = GetSelectedSqlServerInfo();

            // With no server given, nothing is fetched and the list is not touched; OnTextChanged
            // has already cleared it.
            if (serverInfo != null)
            {
                // Copied into a local so the background job reads only this string and never the
                // combo control.
                string serverName = serverInfo.Value.ServerName;
                // Cleared before fetching, so a failed or cancelled fetch leaves an empty list
                // rather than stale names.
                ClearList(mDatabases);

                IList<string> databases = null;

                using (ThreadProgressDialog tpd = new ThreadProgressDialog())
                {
                    tpd.AssureLocalizedStrings();

                    tpd.Text = Localizer.Get(11, "Retrieving list of databases...");
                    // Cancelling aborts the thread. The abort is caught below and ignored, so
                    // databases stays null and the list stays empty.
                    tpd.AbortBackgroundThreadOnCancel = true;
                    tpd.EnableWhileBackgroundThreadRunningTimer = false;

                    tpd.BackgroundJob += delegate(object sender, EventArgs e)
                    {
                        try
                        {
                            // The using block disposes the wrapper even when Connect or
                            // GetDatabaseList throws.
                            using (ServerRawSqlWrapper srsw = new ServerRawSqlWrapper(serverName))
                            {
                                srsw.Connect();
                                databases = srsw.GetDatabaseList();
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is reported and leaves the list empty.
                            UA.ReportException(ex.Message);
                        }
                    };

                    tpd.Run(null);
                }


                // Null here means the job was cancelled or failed, and the list was already
                // cleared above.
                if (databases != null)
                {
                    foreach (string db in databases)
                    {
                        bool addToList = true;

                        // A null filter lists every database.
                        if (DatabaseFilter != null)
                        {
                            AssureDatabaseFilterRegex();
                            if (!DatabaseFilterRegex.IsMatch(db))
                            {
                                addToList = false;
                            }
                        }

                        if (addToList)
                        {
                            // Names are added as strings with no separate display text, which
                            // Database relies on when casting.
                            AddList(mDatabases, db);
                        }
                    }
                }

            }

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

        /// <summary>
        /// mOK and mCancel carry OK and Cancel dialog results and are the form's accept and cancel
        /// buttons, so pressing them closes the dialog with those results.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.mCancel = new Button();
            this.mOK = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.mServers = new ComboBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.mDatabases = new ComboBox();
            this.mNote = new Label();
            this.SuspendLayout();
            // 
            // mCancel
            // 
            this.mCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mCancel.DialogResult = DialogResult.Cancel;
            this.mCancel.Location = new Point(307, 172);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new Size(75, 23);
            this.mCancel.TabIndex = 101;
            this.mCancel.Text = "Cancel";
            // 
            // mOK
            // 
            this.mOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mOK.DialogResult = DialogResult.OK;
            this.mOK.Location = new Point(223, 172);
            this.mOK.Name = "mOK";
            this.mOK.Size = new Size(78, 23);
            this.mOK.TabIndex = 100;
            this.mOK.Text = "OK";
            // 
            // mServers
            // 
            this.mServers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mServers.FormattingEnabled = true;
            this.mServers.Location = new Point(15, 74);
            this.mServers.Margin = new Padding(3, 3, 3, 12);
            this.mServers.Name = "mServers";
            this.mServers.Size = new Size(367, 21);
            this.mServers.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 58);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "SQL Server:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 107);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Database:";
            // 
            // mDatabases
            // 
            this.mDatabases.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mDatabases.FormattingEnabled = true;
            this.mDatabases.Location = new Point(15, 123);
            this.mDatabases.Margin = new Padding(3, 3, 3, 12);
            this.mDatabases.Name = "mDatabases";
            this.mDatabases.Size = new Size(367, 21);
            this.mDatabases.TabIndex = 4;
            // 
            // mNote
            // 
            this.mNote.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mNote.Location = new Point(15, 9);
            this.mNote.Name = "mNote";
            this.mNote.Size = new Size(367, 49);
            this.mNote.TabIndex = 0;
            this.mNote.Text = "Please select a SQL Server and a database from the dropdowns below.";
            // 
            // SelectServerDatabaseDialog
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.mCancel;
            this.ClientSize = new Size(394, 207);
            this.Controls.Add(this.mNote);
            this.Controls.Add(this.mDatabases);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mServers);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(410, 243);
            this.Name = "SelectServerDatabaseDialog";
            this.Text = "Select SQL Server and Database";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
