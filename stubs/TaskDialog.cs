// Stand-in for AutoCAD's task dialog (Autodesk.Windows.TaskDialog), which comes with AutoCAD itself.
// A task dialog is stored under its key in a ResourceDictionary:
//   <adw:TaskDialog x:Key="..." WindowTitle="..." MainInstruction="..." ContentText="...">
//     <adw:TaskDialogButton Id="1001" Text="..." />
//   </adw:TaskDialog>
// where %Name% in a text is filled in from the values handed to CreateFromFile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Autodesk.Windows
{
    public class TaskDialogButton
    {
        public int Id { get; set; }

        public string Text { get; set; }
    }

    [ContentProperty("Buttons")]
    public class TaskDialog
    {
        private Collection<TaskDialogButton> m_buttons = new Collection<TaskDialogButton>();

        public string WindowTitle { get; set; }

        public string MainInstruction { get; set; }

        public string ContentText { get; set; }

        public Collection<TaskDialogButton> Buttons { get { return m_buttons; } }

        public static TaskDialog CreateFromFile(Uri uri, string key)
        {
            return CreateFromFile(uri, key, new Dictionary<string, string>());
        }

        /// <summary>
        /// The task dialog stored under key in the ResourceDictionary at uri, with the values filled in.
        /// </summary>
        public static TaskDialog CreateFromFile(Uri uri, string key, Dictionary<string, string> values)
        {
            // Each load makes new objects, so the dialog can be changed without changing the stored one
            ResourceDictionary resources = (ResourceDictionary)Application.LoadComponent(uri);
            TaskDialog dialog = (TaskDialog)resources[key];

            foreach (KeyValuePair<string, string> value in values)
            {
                string placeholder = "%" + value.Key + "%";
                dialog.WindowTitle = dialog.WindowTitle?.Replace(placeholder, value.Value);
                dialog.MainInstruction = dialog.MainInstruction?.Replace(placeholder, value.Value);
                dialog.ContentText = dialog.ContentText?.Replace(placeholder, value.Value);
            }

            return dialog;
        }

        /// <summary>
        /// Shows the dialog modally over the owner window; returns the id of the button clicked, 0 when none was.
        /// </summary>
        public int Show(IntPtr owner)
        {
            int result = 0;
            Window window = new Window();
            window.Title = WindowTitle;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.WindowStartupLocation = IntPtr.Zero == owner ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            new WindowInteropHelper(window).Owner = owner;

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            foreach (TaskDialogButton button in m_buttons)
            {
                Button control = new Button();
                control.Content = button.Text;
                control.MinWidth = 75;
                control.Margin = new Thickness(6, 0, 0, 0);
                int id = button.Id;
                control.Click += delegate { result = id; window.Close(); };
                buttons.Children.Add(control);
            }

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            panel.MaxWidth = 480;
            panel.Children.Add(new TextBlock { Text = MainInstruction, FontSize = 14, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = ContentText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 12) });
            panel.Children.Add(buttons);
            window.Content = panel;

            window.ShowDialog();
            return result;
        }
    }
}
