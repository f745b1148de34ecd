/*
 * Dialog that defines an event handler binding for a form. The user picks a named element of the
 * form or the form itself, one of its events, a code holder from the parent code design, and a
 * method in that holder's code to call. Once a holder and an event are chosen, the dialog lists
 * the void methods in that holder whose parameters fit the event. The create button generates a
 * new handler method, opens it in the code holder editor and, on OK, replaces the holder in the
 * parent. Validate checks the entered values and the uniqueness of the handler name against the
 * parent's handler list.
 */
using Calrerix.Studio.Core.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Interaction logic for NDCode_NewEventHandler.xaml
    /// </summary>
    public partial class NDCode_NewEventHandler : UserControl, IUINDCodeDialogs
    {
        /// <summary>
        /// Parent code design. It supplies the code holders, the code framework and the handler
        /// list, and it receives added or replaced holders.
        /// </summary>
        NDCodeDesign    mParentNDCode;

        /// <summary>
        /// Handler being edited, or null when a new one is defined. It is excluded from the name
        /// uniqueness check so that it does not clash with its own name.
        /// </summary>
        NDEventHandlerDesign mEventHandler;

        public NDCode_NewEventHandler(NDCodeDesign parent, NDFormPagesContainer formContainer, NDEventHandlerDesign eventHandler)
        {
            InitializeComponent();

            mParentNDCode = parent;
            mEventHandler = eventHandler;

            // Both combos are filled before the existing handler's values are copied in, so that
            // the code holder selection can find a matching item.
            FillTargetObjectCombo(formContainer.EnumerateElements());
            FillCodeHoldersCombo();
            // With a null handler the fields stay empty and the create button starts disabled.
            if (eventHandler != null)
            {
                tbEventHandlerName.Text = eventHandler.Name;
                tbTargetObject.Text = eventHandler.TargetObject;
                tbEventName.Text = eventHandler.EventName;
                tbEventHandlerInCode.Text = eventHandler.EventHandler;
                tbCodeFragmentName.SelectedValue = eventHandler.CodeHolder;
            }

            // Sets the create button's state for the values just loaded. After this, only the code
            // holder and event selection handlers update it.
            EnableNewHandler();
        }

        void FillTargetObjectCombo(IEnumerable<FrameworkElement> controls)
        {
            tbTargetObject.Items.Clear();

            foreach (FrameworkElement control in controls)
            {
                // The code design element itself and elements without a name are not offered as
                // targets.
                if ((control is NDCodeDesign) || String.IsNullOrEmpty(control.Name))
                    continue;

                SortAddItem(tbTargetObject.Items, new NDCode_NewEventHandlerTargetObject() { fObject = control });
            }

            // The form entry is inserted at index 0 after sorting, so it stays first whatever its
            // text would sort as.
            tbTargetObject.Items.Insert(0, new NDCode_NewEventHandlerTargetObject() { fObject = new eForm("[This form]") });
        }

        void FillCodeHoldersCombo()
        {
            tbCodeFragmentName.Items.Clear();
            foreach (NDCodeHolderDesign fragment in mParentNDCode.Codes)
            {
                tbCodeFragmentName.Items.Add(fragment);
            }
        }

        void FillEventHandlerCombo()
        {
            NDCodeHolderDesign NDfragment = tbCodeFragmentName.SelectedItem as NDCodeHolderDesign;
            // Both a code holder and an event must be selected. Otherwise the method list keeps
            // its previous contents.
            if ((NDfragment != null) && (tbEventName.SelectedValue != null))
            {
                // A local copy is passed by ref, so whatever FindMethods does to the text never
                // reaches the holder's Code.
                string codeFragment = NDfragment.Code;

                Type eventParamType = CSharpAnalyzer.GetEventParamType(((NDCode_NewEventHandlerTargetObject)tbTargetObject.SelectedItem).fObject,
                                                    (string)tbEventName.SelectedValue, 1);

                // Only void methods whose parameters are an object followed by the event's
                // parameter type are offered as handlers.
                var methods = CSharpAnalyzer.FindMethods(ref codeFragment, 
                                                        EMethodType.Void,
                                                        new List<SyntaxType>() { SyntaxType.Object, SyntaxType.FromType(eventParamType) });

                tbEventHandlerInCode.ItemsSource = methods;
            }
        }

        /// <summary>
        /// Inserts the item before the first item whose text compares greater, which keeps the list
        /// sorted by ToString under culture-aware String.Compare; equal texts go after the existing
        /// ones. Example: with "Click" and "Drop" in the list, adding "Drag" compares less than
        /// "Drop" at index 1 and is inserted there.
        /// </summary>
        void SortAddItem(ItemCollection items, object newObj)
        {
            object iterObj;
            for (int ii=0; ii < items.Count; ++ii)
            {
                iterObj = items[ii];

                if (String.Compare(newObj.ToString(), iterObj.ToString()) < 0)
                {
                    items.Insert(ii, newObj);
                    return;
                }
            }

            // Reached when nothing compares greater, including when the list is empty, so the item
            // goes last.
            items.Add(newObj);
        }

        void EnableNewHandler()
        {
            // The target is checked by its text, while the event and the holder are checked by
            // their selection.
            bool enabled = !String.IsNullOrEmpty(tbTargetObject.Text) &&
                            (tbEventName.SelectedValue != null) && 
                            (tbCodeFragmentName.SelectedValue != null);

            btnCreateHandler.IsEnabled = enabled;
        }

        void CreateNewHandler()
        {
            string sEventName = (string)tbEventName.SelectedValue;
            NDCode_NewEventHandlerTargetObject targetObj = (NDCode_NewEventHandlerTargetObject)tbTargetObject.SelectedItem;

            HandlerCodeResult handleCode = null;
            // SilverlightCompat is added for every code framework other than WPF.
            CodeGenOptions options = CodeGenOptions.ReturnResult;

            if (mParentNDCode.CodeFramework != Calrerix.Controls.Design.ECodeFramework.WPF)
                options |= CodeGenOptions.SilverlightCompat;

            // The form entry wraps an eForm, so its event is looked up by reflection on the eForm
            // type and the generator is given the type name. Other targets are passed as the
            // element itself.
            if (targetObj.fObject is eForm)
            {
                EventInfo eventInfo = typeof(eForm).GetEvent(sEventName);
                handleCode = CSharpCodeCreator.CreateEventHandler("eForm", eventInfo, tbEventHandlerInCode.Text, options);
            }
            else
                handleCode = CSharpCodeCreator.CreateEventHandler((DependencyObject)targetObj.fObject, (string)tbEventName.SelectedValue,
                                                                tbEventHandlerInCode.Text, options);

            NDCodeHolderDesign fragment = tbCodeFragmentName.SelectedItem as NDCodeHolderDesign;
            // The generated method is added to the editor before the window is shown, so the user
            // sees it and can edit it together with the holder's existing code.
            NDCode_CodeHolderEditor editor = new NDCode_CodeHolderEditor(mParentNDCode, fragment);
            NDCodeCommonWindow dlg = new NDCodeCommonWindow(editor);
            editor.AddMethod(handleCode.Code);

            dlg.Owner = Window.GetWindow(this);
            bool? ret = dlg.ShowDialog();
            // On cancel nothing is changed. On OK the handler combo shows the generated method's
            // name.
            if (ret == true)
            {
                tbEventHandlerInCode.Text = handleCode.Name;

                // an existing code fragment is modified - the attached observers must be notified!

                NDCodeHolderDesign newCodeHolder = new NDCodeHolderDesign() 
                { 
                    Name = editor.CodeHolderName, 
                    Code = editor.GetCode(), 
                    IsService = fragment.IsService
                };

                // The old holder is replaced by one that carries the editor's name and code and
                // keeps the old IsService flag.
                mParentNDCode.SetCodeHolder(fragment, newCodeHolder);
            }
        }

        /// <summary>
        /// Returns false when another handler in items already has the name. Null entries and the
        /// handler being edited are skipped.
        /// </summary>
        bool IsNameUnique(string name, IEnumerable items)
        {
            foreach (NDEventHandlerDesign item in items)
            {
                if (item != null && (mEventHandler != item) && (item.Name == name))
                    return false;
            }

            return true;
        }

        string  GetResourceString(string name)
        {
            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Calrerix.Studio.Properties.Resources", Assembly.GetEntryAssembly());
            string resourceName = Assembly.GetEntryAssembly().GetManifestResourceNames()[1];

            using (System.Resources.ResourceReader resourceReader =
                        new System.Resources.ResourceReader(Assembly.GetEntryAssembly().GetManifestResourceStream(resourceName)))
            {
                foreach (System.Collections.DictionaryEntry entry in resourceReader)
                {
                }

                string type;
                byte[] data;
                resourceReader.GetResourceData(name, out type, out data);

                return Convert.ToString(data);
            }
        }

        #region IUINDCodeDialogs Members

        public bool IsModified
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Trims the three text fields in place, then checks the fields in order and reports only
        /// the first problem found.
        /// </summary>
        public bool Validate(out string errstr)
        {
            errstr = "";

            tbEventHandlerName.Text = tbEventHandlerName.Text.Trim();
            tbTargetObject.Text = tbTargetObject.Text.Trim();
            tbEventName.Text = tbEventName.Text.Trim();

            if (tbEventHandlerName.Text == String.Empty)
            {
                errstr = "Event handler name is required.";
                return false;
            }

            if (tbCodeFragmentName.SelectedItem == null)
            {
                errstr = "Code fragment name is required.";
                return false;
            }

            if (tbTargetObject.Text == String.Empty)
            {
                errstr = "Target object is required.";
                return false;
            }

            if (tbEventName.Text == String.Empty)
            {
                errstr = "Event name is required.";
                return false;
            }

            if (tbEventHandlerInCode.Text == String.Empty)
            {
                errstr = "Event handler (in code) is required.";
                return false;
            }

            try
            {
                // The name is tested by assigning it to a throwaway element, whose Name setter
                // throws for a string that is not a valid element name.
                FrameworkElement fe = new FrameworkElement();
                fe.Name = tbEventHandlerName.Text;
            }
            catch (Exception e)
            {
                errstr = "Invalid name.\r\n" + e.Message;
                return false;
            }

            // Uniqueness is checked against the items of the parent's event handler list.
            if (!IsNameUnique(tbEventHandlerName.Text, mParentNDCode.lbEventHandlers.Items))
            {
                errstr = "The name of the EventHandler must be unique in this context.";
                return false;
            }

            return true;
        }

        #endregion

        #region IUINDCodeDialogs Members


        public bool ShowMaximized
        {
            get { return false; }
        }

        public bool AllowMaximize
        {
            get { return false; }
        }

        public void OnWindowActivated()
        {
        }

        #endregion

        /// <summary>
        /// Refills the event list with the selected target's events, sorted by name. The previous
        /// event choice is cleared along with the old items.
        /// </summary>
        private void tbTargetObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                EventInfo[] events = ((NDCode_NewEventHandlerTargetObject)tbTargetObject.SelectedItem).GetEvents();

                tbEventName.Items.Clear();
                foreach (EventInfo eventInfo in events)
                {
                    SortAddItem(tbEventName.Items, eventInfo.Name);
                }
        }

        private void btnNewCodeFragment_Click(object sender, RoutedEventArgs e)
        {
            // A null holder makes the editor start a new code holder.
            NDCode_CodeHolderEditor editor = new NDCode_CodeHolderEditor(mParentNDCode, null);
            NDCodeCommonWindow dlg = new NDCodeCommonWindow(editor);

            dlg.Owner = Window.GetWindow(this);
            bool? ret = dlg.ShowDialog();
            if (ret == true)
            {
                NDCodeHolderDesign newCodeHolder = new NDCodeHolderDesign() { Name = editor.CodeHolderName, Code = editor.GetCode() };
                mParentNDCode.AddCodeHolder(newCodeHolder);

                // The combo is refilled from the parent before the selection is set, so that the
                // new holder can be found among the items.
                FillCodeHoldersCombo();
                tbCodeFragmentName.SelectedItem = newCodeHolder;
            }
        }

        /// <summary>
        /// Either selection change re-evaluates the create button and relists the matching methods.
        /// </summary>
        private void tbCodeFragmentName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableNewHandler();
            FillEventHandlerCombo();
        }

        private void tbEventName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableNewHandler();
            FillEventHandlerCombo();
        }

        private void btnNewHandler_Click(object sender, RoutedEventArgs e)
        {
            CreateNewHandler();
        }
    } // end partial class NDCode_NewEventHandler

} // end ns
