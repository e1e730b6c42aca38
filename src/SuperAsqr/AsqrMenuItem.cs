/*
 * A menu item with two independent highlight states, the framework's pressed selection and its own
 * focus flag; every change to either redraws it through UpdateLook.
 */
using System;
using Cocos2D;

namespace SuperAsqr {
	public class AsqrMenuItem : CCMenuItem {

		private bool _focused;

		public AsqrMenuItem( Action<CCMenuItem> selector ) : base( selector ) {
		}

		public override void Selected() {
			base.Selected();

			this.UpdateLook();
		}

		public override void Unselected() {
			base.Unselected();
			this.UpdateLook();
		}

		public void Focused() {
			_focused = true;
			this.UpdateLook();
		}

		public void Unfocused() {
			_focused = false;
			this.UpdateLook();
		}

		private void UpdateLook() {
			// Assumes children named SelectedLayer and NormalLayer, each holding its own label,
			// are already attached to this item.
			CCLayerColor layerSelected = (CCLayerColor)this.GetChildByName( "SelectedLayer" );
			CCLabelBMFont labelNormal = (CCLabelBMFont)( (CCLayerColor)this.GetChildByName( "NormalLayer" ) ).GetChildByName( "NormalLabel" );
			CCLabelBMFont labelSelected = (CCLabelBMFont)layerSelected.GetChildByName( "SelectedLabel" );

			// Selected or focused shows the highlighted label and layer in place of the normal
			// label.
			if( this.IsSelected || this._focused ) {
				labelNormal.Visible = false;
				labelSelected.Visible = true;
				layerSelected.Visible = true;
			} else {
				labelNormal.Visible = true;
				labelSelected.Visible = false;
				layerSelected.Visible = false;
			}

			// While pressed, the highlight is drawn at half opacity (128 of 255); focus alone
			// draws it fully opaque.
			if( this.IsSelected ) {
				labelSelected.Opacity = 128;
				layerSelected.Opacity = 128;

			} else {
				labelSelected.Opacity = 255;
				layerSelected.Opacity = 255;
			}
		}
	}
}
