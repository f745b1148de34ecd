/*
 * Stops early when DesignerValidator.ValidateNDCodes fails or PrepareSave returns null, and
 * otherwise hands the serialized XAML, the XML schema, the item details and the localizations to a
 * publish/save window. Publishing, a form with an empty DocumentGuid, or a form without a display
 * name goes straight to the modal window. In every other case a direct save runs first, and the
 * window opens only when that save fails without a server error, with FormUid reset to Guid.Empty.
 */
using System;
using System.IO;
using System.Xml;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Project;
using Calrerix.XAML.Designer.Windows;
using Calrerix.Controls.Design;

namespace Calrerix.XAML.Designer.Editors
{
    public partial class DivDesignerControl
    {
        private async void PublishSaveAsync(bool publish)
        {
            if (!DesignerValidator.ValidateNDCodes(componentPanel, ndPagesContainer))
            {
                return;
            }

            ObtainXmlSchemaTargetSystem();

            XmlDocument xdoc = PrepareSave(ndPagesContainer, true, true);
            if (xdoc == null)
            {
                return;
            }

            // Without a display name, FormName falls back to the item file name minus its
            // extension, so "Order.xaml" becomes "Order", and the modal window is always shown.
            bool noDisplayName = string.IsNullOrEmpty(_itemLink.DisplayName);

            PublishSaveWindow publishSaveWindow = new PublishSaveWindow
            {
                FormUid = _itemLink.DocumentGuid,
                FormVersion = _itemLink.Version,
                FormXaml = xdoc.OuterXml,
                FormSchema = _xmlSchema,
                FormName = noDisplayName
                           ? Path.GetFileNameWithoutExtension(_itemLink.Name)
                           : _itemLink.DisplayName,
                FormDescription = _itemLink.Description,
                FormLabel = _itemLink.LastLabel,
                Localizations = _studioSandbox.GetLocalizations(this),
                IsPublishMode = publish
            };

            if (publish || publishSaveWindow.FormUid == Guid.Empty || noDisplayName)
            {
                if (_studioSandbox.ShowWindow(publishSaveWindow) == true)
                    OnPublishSaveWindowClosed(publishSaveWindow);
            }
            else
            {
                // OnPublishSaveWindowClosed is passed to the direct save as its completion
                // callback. If the failure came from a server error, no window opens.
                if (!await publishSaveWindow.SavePublishDirectAsync(OnPublishSaveWindowClosed) &&
                    !publishSaveWindow.FormServerErrorOccurred)
                {
                    publishSaveWindow.FormUid = Guid.Empty;
                    if (_studioSandbox.ShowWindow(publishSaveWindow) == true)
                        OnPublishSaveWindowClosed(publishSaveWindow);
                }
            }
        }
    }
}
