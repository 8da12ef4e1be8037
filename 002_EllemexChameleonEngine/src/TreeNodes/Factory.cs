/*
 * Maps element names to tree node objects. Each node gets the shared element registry, and nodes
 * that react to user input also get a handler from one DialogCallbacks instance built from the
 * global callback. The two dialog-root names also create the WPF template for that dialog and
 * store it, and the template getter refuses to return it until such a root has been created.
 * Content and footer nodes read that template and cast it to LicenseDialogTemplate, so a license
 * dialog root must be created before either of them.
 */
using System;
using System.Windows;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.Templates;
using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class Factory
    {
        private DialogRegistry dialogRegistry;
        private ElementRegistry elementRegistry;

        /// <summary>
        /// Backing field for the template; it stays null until CreateLicensedialogNode or
        /// CreateProgressdialogNode runs.
        /// </summary>
        FrameworkElement _template = null;
        public FrameworkElement template
        {
            get
            {
                // Asking for the template before any root node was created throws
                // ArgumentException, for example when a "content" element is processed first.
                if(!hadRoot)
                    throw new ArgumentException("Should start with a root element");
                return _template;
            }
            private set { _template = value; }
        }

        /// <summary>
        /// Single callbacks object wrapping the global callback; button, action, check, choice,
        /// progress, edit and link nodes all receive handlers bound to this same instance.
        /// </summary>
        DialogCallbacks callback;

        /// <summary>
        /// The key is stored on the shared callbacks object, not in the factory, so it is the value
        /// held by the object behind every handler given out.
        /// </summary>
        public DialogKey Key 
        {
            get { return callback.key; }
            set { callback.key = value; } 
        }

        /// <summary>
        /// Set by the two root creators and never reset, so after the first root the template
        /// getter no longer throws.
        /// </summary>
        bool hadRoot = false;

        public Factory(DialogRegistry dialogRegistry, ElementRegistry elementRegistry, GlobalCallback callback)
        {
            this.dialogRegistry = dialogRegistry;
            this.elementRegistry = elementRegistry;

            this.callback = new DialogCallbacks(callback);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Para" reaches the default branch. Any
        /// unmatched name, including an empty one, throws a plain Exception with the name appended.
        /// </summary>
        public GenericNode CreateNodeByName(string name)
        {
            switch (name)
            {
                case "licensedialog": return CreateLicensedialogNode();
                case "progressdialog": return CreateProgressdialogNode();
                case "content": return CreateContentNode();
                case "para": return CreateParaNode();
                case "rtf": return CreateRtfNode();
                case "footer": return CreateFooterNode();
                case "button": return CreateButtonNode();
                case "action": return CreateActionNode();
                case "item": return CreateItemNode();
                case "check": return CreateCheckNode();
                case "section": return CreateSectionNode();
                case "choice": return CreateChoiceNode();
                case "progress": return CreateProgressNode();
                case "footnote": return CreateFootnoteNode();
                case "edit": return CreateEditNode();
                case "text": return CreateSimpleTextNode();
                case "bold": return CreateBoldTextNode();
                case "italic": return CreateItalicTextNode();
                case "link": return CreateLinkNode();
                case "break": return CreateBreakNode();
                case "unknownroot": return CreateUnknownRootNode(); 

                default:
                    throw new Exception("unknown node name: " + name);
            }
        }

        /// <summary>
        /// Each root call replaces the stored template, so with two root elements later content
        /// nodes see the most recent template.
        /// </summary>
        public LicensedialogNode CreateLicensedialogNode()
        {
            hadRoot = true;

            var template = new LicenseDialogTemplate();
            this.template = template;

            return new LicensedialogNode(elementRegistry, template, callback);
        }

        public ProgressdialogNode CreateProgressdialogNode()
        {
            hadRoot = true;

            var template = new ProgressDialogTemplate();
            this.template = template;

            return new ProgressdialogNode(elementRegistry, template, callback);
        }

        public ContentNode CreateContentNode()
        {
            // When the root was a progress dialog, the cast throws InvalidCastException; with no
            // root at all, the getter throws first.
            return new ContentNode(elementRegistry, (LicenseDialogTemplate)template);
        }

        public ParaNode CreateParaNode()
        {
            return new ParaNode(elementRegistry);
        }

        public RtfNode CreateRtfNode()
        {
            return new RtfNode(elementRegistry);
        }

        public FooterNode CreateFooterNode()
        {
            // Same rule as content: it needs a license dialog root created earlier.
            return new FooterNode(elementRegistry, (LicenseDialogTemplate)template);
        }

        public ButtonNode CreateButtonNode()
        {
            // Buttons report activation through ButtonActivated, while check, choice, progress and
            // edit nodes below report through AttributeChanged.
            return new ButtonNode(elementRegistry, callback.ButtonActivated);
        }

        public ActionNode CreateActionNode()
        {
            return new ActionNode(elementRegistry, callback.ActionInitiated);
        }

        public ItemNode CreateItemNode()
        {
            return new ItemNode(elementRegistry);
        }

        public CheckNode CreateCheckNode()
        {
            return new CheckNode(elementRegistry, callback.AttributeChanged);
        }

        public SectionNode CreateSectionNode()
        {
            return new SectionNode(elementRegistry);
        }

        public ChoiceNode CreateChoiceNode()
        {
            return new ChoiceNode(elementRegistry, callback.AttributeChanged);
        }

        public ProgressNode CreateProgressNode()
        {
            return new ProgressNode(elementRegistry, callback.AttributeChanged);
        }

        public FootnoteNode CreateFootnoteNode()
        {
            return new FootnoteNode(elementRegistry);
        }

        public EditNode CreateEditNode()
        {
            return new EditNode(elementRegistry, callback.AttributeChanged);
        }

        public SimpleTextNode CreateSimpleTextNode()
        {
            return new SimpleTextNode(elementRegistry);
        }

        public BoldTextNode CreateBoldTextNode()
        {
            return new BoldTextNode(elementRegistry);
        }

        public ItalicTextNode CreateItalicTextNode()
        {
            return new ItalicTextNode(elementRegistry);
        }

        public LinkNode CreateLinkNode()
        {
            return new LinkNode(elementRegistry, callback.NavigateRequested);
        }
        
        public TextBreakNode CreateBreakNode()
        {
            return new TextBreakNode(elementRegistry);
        }

        public UnknownRootNode CreateUnknownRootNode()
        {
            return new UnknownRootNode(elementRegistry);
        }
    }
}
