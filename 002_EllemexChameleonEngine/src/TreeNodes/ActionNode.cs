/*
 * Builds a clickable button from an action element: its title, text, enabled state and image come
 * from the attributes, a key named "button" is required, and clicking passes that key to the
 * callback given to the constructor. CreateReader supplies the matching XML reader type, and
 * SetupWpfElement hands the finished button to the add delegate.
 */
using Ellemex.Chameleon.Engine.CustomControls;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;
using System.Windows;

namespace Ellemex.Chameleon.Engine.TreeNodes {
	internal class ActionNode : GenericNode {
		private ActionCallback initiated;
		private LightweightButton self;
		private ButtonImageHelper ih;

		public ActionNode(ElementRegistry registry, ActionCallback initiated)
			: base(registry) {
			this.initiated = initiated;
		}

		protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader) {
			return new XmlNodes.ActionNode(reader);
		}

		protected override void SetupWpfElement(NodeAddDelegate add) {
			var title = attributes.GetStringAttribute("title");
			var text = attributes.GetStringAttribute("text");
			self = new LightweightButton {
				IsEnabled = attributes.GetBoolAttribute("enabled"),
				Margin = new Thickness(0, 4, 0, 4),
			};

			ih = new ButtonImageHelper(attributes, registry.root.Template, self, self.image);

			SetTitle(title);
			SetText(text);

			var ekey = GetObligatoryKey("button");

			if (initiated == null)
				ThrowAttributeValueWrong("action `" + ekey + "' requires a callback to be passed",
				                         "callback", null);

			// The key is captured once at setup, so each click reports that same key to the
			// callback.
			self.Click += (o, s) => initiated(ekey);

			add(self, this);
		}

		private void SetText(string text) {
			self.text.Text = text;
		}

		private void SetTitle(string title) {
			self.title.Text = title;
		}

	}
}
