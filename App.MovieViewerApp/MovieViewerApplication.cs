/*
 * Supplies the movie viewer's application settings, such as registry root, title, about and splash
 * images and release status, to the base application class, and turns on the splash screen. It
 * also registers the viewer's file extensions and adds an update checker and user forum address
 * during shared initialization. Main calls StartUpShared on a new instance first, and only then
 * creates the MDI editor and passes it to RunEditor through Application.Shared.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using B3.InstallMovieViewerKit;
using B3.CheckForUpdatesKit;

namespace App.MovieViewerApp
{
    public class MovieViewerApplication : TELTATRO.AppKit.Application
    {
        //-----------------------------------------------------------------------
        public override String RegistryRoot
        {
            // The MDI editor returns this same root, and InitShared passes it to the update
            // checker.
            get { return "Movie Viewer"; }
        }
        //-----------------------------------------------------------------------
        public override String Title
        {
            get { return "TorbeTra Movie Viewer V4"; }
        }
        //-----------------------------------------------------------------------
        public override String AboutImageFile
        {
            get { return "resources:Images/About.bmp"; }
        }
        //-----------------------------------------------------------------------
        public override String SplashImageFile
        {
            get { return "resources:Images/About.bmp"; }
        }
        //-----------------------------------------------------------------------
        public override ReleaseStatus ReleaseStatus
        {
            get { return ReleaseStatus.Released; }
        }
        //-----------------------------------------------------------------------
        public MovieViewerApplication()
        {
            // Set in the constructor so the flag is already in place when Main calls
            // StartUpShared.
            base.RunSplash = true;
        }
        //-----------------------------------------------------------------------
        protected override void RegisterFileExtensions()
        {
            MovieViewerFileExtensions.Install();
        }
        //-----------------------------------------------------------------------
        protected override void InitShared()
        {
            // Base shared setup runs first; the update controller and forum address are then set
            // on top of it.
            base.InitShared();

            CheckForUpdatesController = new CheckForUpdatesController(RegistryRoot);
            UserForumsUrl = new Url("http://forums.madcapsoftware.com");
        }
        //-----------------------------------------------------------------------
        [STAThread]
        static void Main()
        {
            new MovieViewerApplication().StartUpShared();

            Editor e = new MovieViewerMdiEditor();
            TELTATRO.AppKit.Application.Shared.RunEditor(e);
        }
        //-----------------------------------------------------------------------
    }
}
