// Stands where Xamarin.Mac's generated designer file and the storyboard stand: the outlets,
// made in code when the view loads.
using AppKit;

namespace MacMBoxExport
{
    partial class ViewController
    {
        public NSPopUpButton PopupExportType { get; private set; }
        public NSProgressIndicator Tab1BusyCursor { get; private set; }
        public NSProgressIndicator FirstProgressBar { get; private set; }
        public NSProgressIndicator Tab4ProgressBar { get; private set; }
        public NSTextField Tab4StatusText { get; private set; }
        public NSButton BackButton { get; private set; }
        public NSButton StopButton { get; private set; }
        public NSButton XButton { get; private set; }

        public override void LoadView()
        {
            View = new NSView();
            PopupExportType = new NSPopUpButton();
            PopupExportType.AddItems(new string[] { "PST", "EML", "EMLX", "MSG", "HTML", "MHT", "CSV", "PDF", "Thunderbird", "IMAP" });
            Tab1BusyCursor = new NSProgressIndicator();
            FirstProgressBar = new NSProgressIndicator();
            Tab4ProgressBar = new NSProgressIndicator();
            Tab4StatusText = new NSTextField();
            BackButton = new NSButton() { Title = "Back" };
            StopButton = new NSButton() { Title = "Stop" };
            XButton = new NSButton() { Title = "X" };
            foreach (NSView control in new NSView[] { PopupExportType, Tab1BusyCursor, FirstProgressBar, Tab4ProgressBar, Tab4StatusText, BackButton, StopButton, XButton })
            {
                View.AddSubview(control);
            }
        }
    }
}
