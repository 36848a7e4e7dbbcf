// Stand-in for Travelport Smartpoint (the host program): its windows, terminal toolbar and message boxes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Travelport.Smartpoint.Controls;

namespace Travelport.Smartpoint.Helpers.UI
{
    public interface ISmartpointWindow
    {
        string SmartWindowID { get; }
        string Name { get; set; }
        object DataContext { get; set; }
        object Content { get; set; }
        string Title { get; set; }
        Window Owner { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        WindowStartupLocation WindowStartupLocation { get; set; }
        WindowStyle WindowStyle { get; set; }
        Thickness BorderThickness { get; set; }
        ResizeMode ResizeMode { get; set; }
        event CancelEventHandler Closing;
        void Show();
        void Hide();
        bool? ShowDialog();
    }

    public class SmartpointWindow : Window, ISmartpointWindow
    {
        public SmartpointWindow(string id)
        {
            SmartWindowID = id;
            Name = "Window_" + id;
        }

        public string SmartWindowID { get; }
    }

    public class SmartTerminalWindow
    {
        public ObservableCollection<FrameworkElement> DraggableToolbarVisible { get; } = new ObservableCollection<FrameworkElement>();
    }

    public sealed class UIHelper
    {
        public static UIHelper Instance { get; } = new UIHelper();

        public PnrViewerControl CurrentPnrViewerControl { get; set; }
        public object CurrentTEControl { get; set; }
        public SmartTerminalWindow CurrentSmartTerminalWindow { get; set; } = new SmartTerminalWindow();
        public List<ISmartpointWindow> SmartpointWindows { get; } = new List<ISmartpointWindow>();

        public ISmartpointWindow CreateNewSmartpointWindow(string id)
        {
            var window = new SmartpointWindow(id);
            SmartpointWindows.Add(window);
            return window;
        }

        public void AddButtonToDraggableToolbar(SmartTerminalWindow window, SmartCustomToolbarButton button)
        {
            window.DraggableToolbarVisible.Add(button);
        }

        public void ShowMessageBox(string title, List<string> messages, MessageBoxImage image)
        {
            MessageBox.Show(string.Join(Environment.NewLine, messages), title, MessageBoxButton.OK, image);
        }

        public void ShowMessageBox(string message, MessageBoxImage image)
        {
            MessageBox.Show(message, "Smartpoint", MessageBoxButton.OK, image);
        }
    }
}
