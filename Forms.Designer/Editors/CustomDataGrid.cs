/*
 * Provides a data grid whose copy and delete commands are turned off, plus an extension that tells
 * whether its bound items hold any pending edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Calrerix.Studio.Editors
{
    class CustomDataGrid : DataGrid
    {
        public CustomDataGrid()
            : base()
        {
        }

        /// <summary>
        /// Reporting false stops the built-in copy command, and its keyboard shortcut, from
        /// running; the empty execute override below also skips the base copy behaviour.
        /// </summary>
        protected override void OnCanExecuteCopy(CanExecuteRoutedEventArgs args)
        {
            // отключим копирование
            args.CanExecute = false;
        }

        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
        }

        /// <summary>
        /// Delete follows the same pattern as copy, so rows cannot be removed through the grid's
        /// delete command.
        /// </summary>
        protected override void OnCanExecuteDelete(CanExecuteRoutedEventArgs e)
        {
            // отключим удаление
            e.CanExecute = false;
        }

        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
        }

    }

    static class CustomDataGridExtensions
    {
        /// <summary>
        /// Проверяет на наличие Проперти в состоянии New, Changed or Deleted
        /// </summary>
        /// <param name="dataGrid">себя</param>
        /// <returns>да/нет</returns>
        public static bool HasChangedProperties(this CustomDataGrid dataGrid)
        {
            // Only a ListCollectionView source is scanned, so any other or null source gives
            // false. The first StatedLocalizedProperty that is New, Changed or Deleted returns
            // true, and other items are ignored.
            var lsv = dataGrid.ItemsSource as ListCollectionView;
            if (lsv != null)
            {
                StatedLocalizedProperty sp;
                foreach (var item in lsv)
                {
                    sp = item as StatedLocalizedProperty;
                    if (sp != null)
                    {
                        switch (sp.State)
                        {
                            case EPropertyState.New:
                            case EPropertyState.Changed:
                            case EPropertyState.Deleted:
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
