/*
 * Shows compile errors and warnings in the lstErrs list, with filtering by kind and a count of
 * each kind. Setting ItemsSource copies the items into a new List wrapped in a ListCollectionView,
 * applies a filter built from the chkErrs and chkWarns check state, and then recounts.
 * Filter_Click rebuilds the filter on that same view. The counts come from the unfiltered source,
 * so filtering never changes them. A double-click on a row is passed on through ItemActivated, and
 * the Copy command puts the selected error's text on the clipboard. ErrorWarningIconConvertor
 * turns an IsWarning flag into an icon URI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Calrerix.Forms.Render.FormServer.Data;

namespace Calrerix.Forms.Silverlight.Controls {
    /// <summary>
    /// Interaction logic for ErrorsListView.xaml
    /// </summary>
    public partial class ErrorsListView : Grid {
        public event RoutedEventHandler ItemActivated;

        private IEnumerable<CompileErrorInfo> _itemsSource = null;

        public ErrorsListView() {
            InitializeComponent();
            Focusable = true;
        }

        public IEnumerable<CompileErrorInfo> ItemsSource {
            get { return _itemsSource; }
            set {
                if (value != null) {
                    // The view wraps a snapshot List, so the list shows the items as they were
                    // when ItemsSource was set.
                    ListCollectionView collectionView = new ListCollectionView(new List<CompileErrorInfo>(value));
                    lstErrs.ItemsSource = collectionView;
                    
                    // A new view starts with no filter, so the current check box state has to be
                    // applied to it again here.
                    CreateErrorsFilter();
                } else {
                    lstErrs.ItemsSource = null;
                }
                // The field is set before ShowErrorCounts because that method counts from
                // _itemsSource, not from the filtered view.
                _itemsSource = value;
                ShowErrorCounts();
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e) {
            base.OnGotFocus(e);
            // Focus given to this Grid is passed on to the list so that keyboard commands such as
            // Copy act on it.
            lstErrs.Focus();
        }


        /// <summary>
        /// Each item with IsWarning true counts as a warning and every other item counts as an
        /// error. For example, three items with one warning give "2 Error(s)" and "1 Warning(s)". A
        /// null source gives 0 and 0.
        /// </summary>
        private void ShowErrorCounts() {
            int countWarns = 0;
            int countErrs = 0;
            if (_itemsSource != null) {
                foreach (var item in _itemsSource) {
                    if (item.IsWarning) {
                        countWarns++;
                    } else {
                        countErrs++;
                    }
                }
            }
            txtErrs.Text = string.Format("{0} Error(s)", countErrs);
            txtWarns.Text = string.Format("{0} Warning(s)", countWarns);
        }

        private void CreateErrorsFilter() {
            ListCollectionView view = lstErrs.ItemsSource as ListCollectionView;
            if (view != null) {
                // IsChecked is a bool?, so an unchecked or indeterminate box counts as off. Both
                // on removes the filter, one on shows only that kind, and both off installs
                // FilterNothing, which hides every row.
                if ((chkErrs.IsChecked == true) && (chkWarns.IsChecked == true)) {
                    view.Filter = null;
                } else if (chkErrs.IsChecked == true) {
                    view.Filter = new Predicate<object>(FilterErrors);
                } else if (chkWarns.IsChecked == true) {
                    view.Filter = new Predicate<object>(FilterWarnings);
                } else view.Filter = new Predicate<object>(FilterNothing);
            }
        }

        private bool FilterErrors(object value) {
            // The cast holds because the view is built only from a List<CompileErrorInfo>.
            return !((CompileErrorInfo)value).IsWarning;
        }

        private bool FilterWarnings(object value) {
            return ((CompileErrorInfo)value).IsWarning;
        }

        private bool FilterNothing(object value) {
            return false;
        }


        private void CopyErrorMessage() {
            // With no selection this does nothing, so the clipboard keeps whatever it held.
            if (lstErrs.SelectedValue != null) {
                Clipboard.SetText(((CompileErrorInfo)lstErrs.SelectedValue).ErrorText);
            }
        }

        private void Filter_Click(object sender, RoutedEventArgs e) {
            CreateErrorsFilter();
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e) {
            CopyErrorMessage();
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // The sender and mouse arguments are passed through unchanged. With no subscribers the
            // double-click is ignored.
            if (ItemActivated != null) {
                ItemActivated(sender, e);
            }
        }

    }

    /// <summary>
    /// One-way converter: false gives the error icon, true gives the warning icon, and any value
    /// that is not a bool is returned unchanged.
    /// </summary>
    internal class ErrorWarningIconConvertor : IValueConverter {
        private static Uri _uriErr;
        private static Uri _uriWrn;

        static ErrorWarningIconConvertor() {
            // Both URIs are built once for the type and point into this assembly's Resources
            // folder.
            _uriErr = new Uri("/Calrerix.Forms.WPFProxySL.Controls;component/Resources/Error.png", UriKind.Relative);
            _uriWrn = new Uri("/Calrerix.Forms.WPFProxySL.Controls;component/Resources/Warning.png", UriKind.Relative);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is bool) {
                if ((bool)value == false) {
                    return _uriErr;
                } else {
                    return _uriWrn;
                }
            } else return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The converter only supports binding from source to target.
            throw new NotSupportedException();
        }
    }
}
