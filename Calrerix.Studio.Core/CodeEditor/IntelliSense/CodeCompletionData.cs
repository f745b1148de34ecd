/*
 * Defines the shared base for editor completion entries, which AvalonEdit lists and later
 * completes through Complete. Each entry carries a kind, the text to insert, display content, a
 * tooltip description, a priority and static/public flags. A static table built once maps each
 * kind to an icon, and the constructor looks up the icon from the kind it is given. Subclasses
 * overwrite Kind, Text, Content and Description through the protected setters, so a derived
 * constructor that changes Kind must call GetImage again. Merge gathers further method entries of
 * the same name into MethodOverloads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{

    public abstract class CodeCompletionData : ICompletionData
    {
        /// <summary>
        /// Resource paths into this assembly, one per icon. Constructor has no path and maps to a
        /// null image in the table.
        /// </summary>
        private const string IMAGEPATH_CLASS = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/class.png";
        private const string IMAGEPATH_ENUM = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/enum.png";
        private const string IMAGEPATH_FIELD = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/field.png";
        private const string IMAGEPATH_IFACE = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/iface.png";
        private const string IMAGEPATH_METHOD = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/method.png";
        private const string IMAGEPATH_PROP = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/prop.png";
        private const string IMAGEPATH_STRUCT = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/struct.png";
        private const string IMAGEPATH_CONST = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/const.png";
        private const string IMAGEPATH_EVENT = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/event.png";
        private const string IMAGEPATH_DELEGATE = "Calrerix.Studio.Core;component/CodeEditor/IntelliSense/Images/delegate.png";

        #region Fields
        /// <summary>
        /// Set by subclasses for generic methods; they use it to append "&lt;&gt;" to the inserted
        /// text or to the displayed content.
        /// </summary>
        internal bool HasTypeParams = false;
        #endregion

        #region Properties

        public CodeCompletionDataKind Kind { get; protected set; }

        public ImageSource Image { get; protected set; }

        public string Text { get; protected set; }

        public object Content { get; protected set; }

        public object Description { get; protected set; }

        public double Priority { get; protected set; }

        public bool IsStatic { get; protected set; }

        public bool IsPublic { get; protected set; }

        public IList<CodeCompletionData> MethodOverloads { get; protected set; }
        #endregion

        #region Constructor (s)

        /// <summary>
        /// This runs after the static field initializer on _images, which sets it to null, so
        /// GetImage sees the dictionary built here. Kinds left out, such as Unknown, get no entry,
        /// and GetImage returns null for them.
        /// </summary>
        static CodeCompletionData()
        {
            _images = new Dictionary<CodeCompletionDataKind, ImageSource>()
            {
                [CodeCompletionDataKind.Class] = ImageCache.Load(IMAGEPATH_CLASS, null),
                [CodeCompletionDataKind.Enum] = ImageCache.Load(IMAGEPATH_ENUM, null),
                [CodeCompletionDataKind.Field] = ImageCache.Load(IMAGEPATH_FIELD, null),
                [CodeCompletionDataKind.Interface] = ImageCache.Load(IMAGEPATH_IFACE, null),
                [CodeCompletionDataKind.Method] = ImageCache.Load(IMAGEPATH_METHOD, null),
                [CodeCompletionDataKind.Constructor] = null,
                [CodeCompletionDataKind.Property] = ImageCache.Load(IMAGEPATH_PROP, null),
                [CodeCompletionDataKind.Struct] = ImageCache.Load(IMAGEPATH_STRUCT, null),
                [CodeCompletionDataKind.Event] = ImageCache.Load(IMAGEPATH_EVENT, null),
                [CodeCompletionDataKind.Delegate] = ImageCache.Load(IMAGEPATH_DELEGATE, null),
                [CodeCompletionDataKind.Constant] = ImageCache.Load(IMAGEPATH_CONST, null),
            };
        }

        public CodeCompletionData(CodeCompletionDataKind kind,
            string text,
            object content,
            object description,
            bool isStatic,
            double priority = 0)
        {
            Kind = kind;
            Image = GetImage(kind);
            Text = text;
            // Content falls back to the text, so the list item shows the insertion text when no
            // separate display object is given.
            Content = content ?? text;
            Description = description;
            Priority = priority;
            // Every entry starts as public; subclasses overwrite IsPublic from the member's
            // accessibility.
            IsPublic = true;
            IsStatic = isStatic;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the typed segment with Text, not Content. A reflection entry for a generic
        /// method therefore inserts "Name&lt;&gt;", while a semantic entry shows "Name&lt;&gt;" but
        /// inserts only "Name".
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, this.Text);
        }

        /// <summary>
        /// Only method entries collect overloads; merging into any other kind is ignored. The list
        /// is created on the first merge, so MethodOverloads stays null for a method that never
        /// receives one.
        /// </summary>
        public void Merge(CodeCompletionData hint)
        {
            if (Kind == CodeCompletionDataKind.Method)
            {
                if (MethodOverloads == null)
                    MethodOverloads = new List<CodeCompletionData>(1);

                MethodOverloads.Add(hint);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null both for kinds missing from the table and for Constructor, whose entry is
        /// null.
        /// </summary>
        protected System.Windows.Media.ImageSource GetImage(CodeCompletionDataKind kind)
        {
            ImageSource img;
            if (!_images.TryGetValue(kind, out img))
                return null;

            return img;
        }
        #endregion

        #region Static

        static Dictionary<CodeCompletionDataKind, ImageSource> _images = null;

        #endregion
    }
}
