/*
 * Hosts the viewer's MDI window and configures it. Init sets the icon, test folders and file
 * patterns and loads the embedded help manual, then calls base.Init. The open dialog gets three
 * filters. NewContainedEditor chooses a viewer or a player by file extension and falls back to the
 * base class. The main menu is built from five standard menus. The toolbar overrides and OnCommand
 * only pass through to the base class, and the news toolbar hook adds nothing.
 */
using System;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using B3.HelpViewerKit;
using B3.MoviePlayerKit;
using B3.MovieViewerKit;
using System.Windows.Forms;
using CommandContext = TELTATRO.AppKit.CommandContext;

namespace App.MovieViewerApp
{
    public class MovieViewerMdiEditor : MdiEditor
    {
        //-----------------------------------------------------------------------
        public override bool OnCommand( CommandContext cc )
        {
            // Adds no commands of its own; every command goes to the base handler.
            return base.OnCommand(cc);
        }

        //-----------------------------------------------------------------------
        public override String RegistryRoot
        {
            get { return "Movie Viewer"; }
        }
        ///-----------------------------------------------------------------------------------
        public MovieViewerMdiEditor()
        {
            // Find is switched off for this editor.
            SupportsFind = false;
        }
        //-----------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        //-----------------------------------------------------------------------
        public override void Init()
        {
            Icon = ApplicationResources.Shared.GetSharedIcon(typeof(B3.MoviePlayerKit.Resources), "Application.Icon");
            // The test folder is a fixed absolute path. Folders are matched by the folder pattern
            // below, and their files by the semicolon-separated movie extensions.
            TestFolders = new StringList();
            TestFolders.Add("R:\\B3\\Source.Net\\Applications\\App.MovieViewer\\TestFolder");
            TestFolderPattern = "*.test";
            TestFilePattern = "*.mcmv;*.mcmovie;*.mcmoviesys";

            //Help
            IUrl url = new Url("resources:MovieViewer.mchelpf/Manual.mchelp");
            // The help system is loaded from an embedded resource and assigned before base.Init
            // runs, so the base setup already sees a help viewer.
            HelpSystem helpSystem = new HelpSystem();
            helpSystem.Load(url);
            HelpViewer = helpSystem;


            // Base initialization comes last, after the icon, test settings and help are set.
            base.Init();
        }
        //-----------------------------------------------------------------------
        protected override void InitOpenFileDialog(OpenFileDialog dlg)
        {
            // Set default file filters
            dlg.Filter = "TorbeTra Movie files (*.mcmovie;*.mcmoviesys;*.mcmv)|*.mcmovie;*.mcmoviesys;*.mcmv";
            // Each filter is a description and pattern pair joined by '|'. Appending gives three
            // pairs: movie files, Mimic files, all files.
            dlg.Filter += "|Mimic files (*.miprj;*.mimov)|*.miprj;*.mimov";
            dlg.Filter += "|All files (*.*)|*.*";
            // FilterIndex is 1-based, so movie files are the default filter.
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
        }
        //-----------------------------------------------------------------------
        protected override Editor NewContainedEditor(IUrl url)
        {
            // Called to instantiate the appropriate editor for the passed URL
            // Please see the base method for details on what it does, how to use it

            if (url.HasExtensionIn("mcmv"))
                return new MovieViewer();
            else if (url.HasExtensionIn("mcmovie;mcmoviesys;mimov;miprj"))
                return new MoviePlayer();
            // Example: "clip.mcmv" gets a MovieViewer and "demo.miprj" gets a MoviePlayer. Any
            // extension outside these five lists goes to the base method.
            return base.NewContainedEditor(url);
        }
        //-----------------------------------------------------------------------
        protected override void BuildMainMenu(MenuStrip menu)
        {
            // Five standard menus are built in a fixed order: File, Edit, View, Tools and Help.
            BuildFileMenu(menu);
            BuildEditMenu(menu);
            BuildViewMenu(menu);
            BuildToolsMenu(menu);
            BuildHelpMenu(menu);
        }
        //-----------------------------------------------------------------------
        protected override void BuildToolsMenuItems(ToolStripMenuItem menu)
        {
            // No extra Tools items; only the base items are added.
            base.BuildToolsMenuItems(menu);
        }
        //-----------------------------------------------------------------------
        protected override void BuildViewMenuItems(ToolStripMenuItem menu)
        {
            base.BuildViewMenuItems(menu);
        }
        //-----------------------------------------------------------------------
        protected override void BuildToolStrips1()
        {
            base.BuildToolStrips1();
        }
        //-----------------------------------------------------------------------
        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            base.BuildStandardToolStripItems(strip);
        }
        //-----------------------------------------------------------------------
        protected override void AddNewsDocumentToolStripItems(ToolStrip strip)
        {
        }
    }
}
