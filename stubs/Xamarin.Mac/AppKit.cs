// Stand-in for Xamarin.Mac's AppKit namespace (the macOS host is not rebuilt here):
// the controls only hold their state; View asks LoadView to make the view, as AppKit does;
// an alert and a text field print what they show to standard output, and an alert answers
// with its first button.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public static class NSApplication
    {
        public static void Init()
        {
        }
    }

    public class NSView : NSObject
    {
        readonly List<NSView> subviews = new List<NSView>();

        public bool Hidden { get; set; }

        public NSView[] Subviews => subviews.ToArray();

        public void AddSubview(NSView aView)
        {
            subviews.Add(aView);
        }
    }

    public class NSViewController : NSObject
    {
        NSView view;

        public NSView View
        {
            get
            {
                if (view == null)
                {
                    LoadView();
                    ViewDidLoad();
                }
                return view;
            }
            set { view = value; }
        }

        public virtual void LoadView()
        {
        }

        public virtual void ViewDidLoad()
        {
        }
    }

    public class NSControl : NSView
    {
        public bool Enabled { get; set; } = true;
    }

    public class NSButton : NSControl
    {
        public string Title { get; set; }
    }

    public class NSTextField : NSControl
    {
        string stringValue = "";

        public string StringValue
        {
            get { return stringValue; }
            set
            {
                stringValue = value;
                // Printing to standard output happens only in this stub. AppKit just shows the
                // value in the field.
                Console.WriteLine(value);
            }
        }
    }

    public class NSMenuItem : NSObject
    {
        public string Title { get; set; }
    }

    public class NSPopUpButton : NSButton
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenuItem SelectedItem { get; private set; }

        public void AddItems(string[] titles)
        {
            foreach (string title in titles)
            {
                items.Add(new NSMenuItem { Title = title });
            }
            if (SelectedItem == null && items.Count > 0)
            {
                SelectedItem = items[0];
            }
        }

        public void SelectItem(string title)
        {
            foreach (NSMenuItem item in items)
            {
                if (item.Title == title)
                {
                    SelectedItem = item;
                }
            }
        }
    }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }

        public void StartAnimation(NSObject sender)
        {
        }

        public void StopAnimation(NSObject sender)
        {
        }
    }

    public enum NSAlertStyle
    {
        Warning,
        Informational,
        Critical
    }

    public enum NSImageName
    {
        Caution,
        StatusAvailable
    }

    public class NSImage : NSObject
    {
        public static NSImage ImageNamed(NSImageName name)
        {
            return new NSImage();
        }
    }

    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();

        public NSAlertStyle AlertStyle { get; set; }
        public string InformativeText { get; set; }
        public string MessageText { get; set; }
        public NSImage Icon { get; set; }

        public void AddButton(string title)
        {
            buttons.Add(title);
        }

        /// <summary>
        /// This stub prints the alert and at once returns 1000, the code AppKit uses for the first
        /// button, so every caller sees its first button chosen. AppKit instead shows a modal
        /// dialog and returns the code of the button the user clicks.
        /// </summary>
        public nint RunModal()
        {
            Console.WriteLine("[Alert] " + MessageText + ": " + InformativeText + (buttons.Count > 0 ? " [" + string.Join("] [", buttons) + "]" : ""));
            return 1000;
        }
    }
}
