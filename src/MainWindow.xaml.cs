/*
 * Hosts the main view. The constructor sets a MainViewModel built with new helpers as the
 * DataContext before InitializeComponent, so the view model exists when the markup loads. The grid
 * mouse handlers find the first CheckBox inside the grid under the pointer and, when it is
 * disabled, lay a TextBoxAdorner over it. The handlers share _adorner and _lastCheckBox to track
 * one current adorner and the CheckBox it sits on.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SupportCollector.Helper;

namespace SupportCollector
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The adorner currently tracked, or null when none is tracked.
        /// </summary>
        private TextBoxAdorner _adorner;
        /// <summary>
        /// The CheckBox whose adorner layer received _adorner. Removal needs this to find that
        /// layer again.
        /// </summary>
        private CheckBox _lastCheckBox;


        public MainWindow()
        {
            DataContext = new MainViewModel(new ZipHelper(), new InstallCheckHelper());
            InitializeComponent();
        }

        /// <summary>
        /// MouseMove handler; MainWindow.xaml attaches only MouseEnter and MouseLeave.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Find the CheckBox in the grid
            var checkBox = FindVisualChild<CheckBox>((DependencyObject)sender);

            if (checkBox is not null)
            {
                // Get the adorner layer
                var layer = AdornerLayer.GetAdornerLayer(checkBox);

                if (!checkBox.IsEnabled)
                {
                    // Show the adorner if the CheckBox is disabled
                    if (_adorner is null || _lastCheckBox != checkBox)
                    {
                        // Removal goes through the previous CheckBox's layer, because that is
                        // where the old adorner was added.
                        if (_adorner != null)
                        {
                            var oldLayer = AdornerLayer.GetAdornerLayer(_lastCheckBox);
                            oldLayer?.Remove(_adorner);
                        }
                        _adorner = new TextBoxAdorner(checkBox);
                        layer?.Add(_adorner);
                        _lastCheckBox = checkBox;
                    }
                }
                else
                {
                    // Remove the adorner if the CheckBox is enabled
                    if (_adorner is not null)
                    {
                        layer?.Remove(_adorner);
                        _adorner = null;
                        _lastCheckBox = null;
                    }
                }
            }
            else
            {
                // Remove the adorner if no CheckBox was found
                if (_adorner is not null)
                {
                    var lastCheckBoxLayer = AdornerLayer.GetAdornerLayer(_lastCheckBox);
                    lastCheckBoxLayer?.Remove(_adorner);
                    _adorner = null;
                    _lastCheckBox = null;
                }
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Find the CheckBox in the grid
            var checkBox = FindVisualChild<CheckBox>((DependencyObject)sender);
            // The grid must contain a CheckBox, since IsEnabled is read from the lookup result
            // below.
            var layer = AdornerLayer.GetAdornerLayer(checkBox);

            if (_adorner is not null)
            {
                // Remove the previous adorner
                var oldLayer = AdornerLayer.GetAdornerLayer(_lastCheckBox);
                oldLayer?.Remove(_adorner);
                _adorner = null;
            }

            // _adorner was cleared just above, so a disabled box always gets a new adorner here.
            if (!checkBox.IsEnabled)
            {
                // Show the adorner if the CheckBox is disabled
                if (_adorner is null || _lastCheckBox != checkBox)
                {

                    _adorner = new TextBoxAdorner(checkBox);
                    layer?.Add(_adorner);
                    _lastCheckBox = checkBox;
                }
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Find the CheckBox in the grid
            var checkBox = FindVisualChild<CheckBox>((DependencyObject)sender);
            var layer = AdornerLayer.GetAdornerLayer(checkBox);

            // Only an adorner on a different CheckBox is removed. Leaving the grid whose CheckBox
            // carries the adorner removes nothing and resets neither field, so that adorner stays
            // until the next Grid_MouseEnter removes it.
            if (_lastCheckBox != checkBox)
            {
                // If _lastCheckBox is different, remove the adorner from the _lastCheckBox
                if (_adorner is not null)
                {
                    var lastCheckBoxLayer = AdornerLayer.GetAdornerLayer(_lastCheckBox);
                    lastCheckBoxLayer?.Remove(_adorner);
                }
            }
        }

        /// <summary>
        /// Searches depth-first in pre-order: each child is tested before its own descendants and
        /// before its later siblings, and the first match in that order is returned. Returns null
        /// when nothing matches.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                {
                    return result;
                }
                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Hands the link to Process.Start. Setting Handled to true keeps the event from routing
        /// further.
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
