/*
 * Shows a modal dialog with a title, a message and a stack of buttons, and optionally a plus/minus
 * picker for an integer. Callers set Title and Message, then call AddButton and AddRangeButtons in
 * top-to-bottom order, then call Show. Show saves and replaces the shared MenuManager navigation
 * state, pauses the running scene and slides the box in. A button click restores that saved state,
 * resumes the scene, removes the box and reports the clicked button's index through the static
 * Callback. The picker's value is left in the static RangeValue.
 */
using Cocos2D;
using CocosDenshion;
using System;

namespace SuperAsqr
{
    public class KMessageBox : CCLayerColor
    {
        public string Title
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Shared by every instance, so it must be set before a click for the selected index to be
        /// delivered anywhere.
        /// </summary>
        public static IMessageBackCallback Callback
        {
            get;
            set;
        }

        /// <summary>
        /// True from the end of Show until a button is clicked or the box is cleaned up.
        /// </summary>
        public static bool IsShown
        {
            get;
            set;
        }

        private CCSize MyScreenSize;
        /// <summary>
        /// MyButtons and MyMenus stay index-aligned. Entry i of MyButtons is the clickable item of
        /// menu i, or null for a picker row, so a click's index in MyButtons matches the order in
        /// which rows were added.
        /// </summary>
        private System.Collections.Generic.List<AsqrMenuItem> MyButtons;
        private System.Collections.Generic.List<CCMenu> MyMenus;
        /// <summary>
        /// Indices into MyButtons, left at -1 when no button was marked.
        /// </summary>
        private int MyCancelIndex;
        private int MyDefaultIndex;
        /// <summary>
        /// Holds MenuManager's navigation state, taken in Show and put back in OnButtonClick, so
        /// the screen beneath gets back its own keyboard focus and back item.
        /// </summary>
        private System.Collections.Generic.Dictionary<AsqrMenuItem, MenuManagerItem> MenuItems;
        private MenuManagerItem CurrentItem;
        private MenuManagerItem BackItem;

        /// <summary>
        /// Static so it can still be read after the box is removed. It holds the picker's value,
        /// which only the plus and minus buttons change.
        /// </summary>
        public static int RangeValue
        {
            get;
            set;
        }

        private int MyRangeMin;
        private int MyRangeMax;
        private int MyRangeChangeBy;
        private string MyRangeLabelFormat;
        private CCLabelBMFont MyRangeLabel;

        static KMessageBox()
        {
            KMessageBox.Callback = null;
            KMessageBox.IsShown = false;
        }

        public KMessageBox()
        {
            this.InitMessageBox();
        }

        public override bool Init()
        {
            // Fills the box with a mostly opaque light grey. The box takes the full screen width
            // on mobile and half of it elsewhere, and three quarters of the screen height.
            return this.InitWithColor(new CCColor4B(246, 246, 246, 224), CCDirector.SharedDirector.WinSize.Width / (General.IsMobile ? 1f : 2f), CCDirector.SharedDirector.WinSize.Height * 3f / 4f);
        }

        private void InitMessageBox()
        {
            this.MyScreenSize = CCDirector.SharedDirector.WinSize;
            this.MyDefaultIndex = -1;
            this.MyCancelIndex = -1;
            this.MyButtons = new System.Collections.Generic.List<AsqrMenuItem>();
            this.MyMenus = new System.Collections.Generic.List<CCMenu>();
            this.MenuItems = new System.Collections.Generic.Dictionary<AsqrMenuItem, MenuManagerItem>();
        }

        public void AddButton(string caption, bool isDefault, bool isCancel)
        {
            CCMenu menu = null;
            AsqrMenuItem button = null;
            if (isDefault)
            {
                // Count before the Add below is the new button's index. If more than one button is
                // flagged, the last one wins.
                this.MyDefaultIndex = this.MyButtons.Count;
            }
            if (isCancel)
            {
                this.MyCancelIndex = this.MyButtons.Count;
            }
            // Each button gets its own menu, as wide as the box less a gap on each side and one
            // eighth of the screen high less two gaps.
            this.MyMenus.Add(General.CreateMenu(caption, ref button, ref menu, new Action<CCMenuItem>(this.OnButtonClick), new CCSize(this.ContentSize.Width - General.ButtonGap * 2f, this.MyScreenSize.Height / 8f - General.ButtonGap * 2f), 0.5f));
            this.MyButtons.Add(button);
        }

        /// <summary>
        /// Adds one picker row whose value starts at currentValue and moves by rangeChangeBy
        /// between min and max. Every "#" in labelFormat is replaced by the value, so "# lives"
        /// with 3 shows "3 lives".
        /// </summary>
        public void AddRangeButtons(int min, int max, int currentValue, int rangeChangeBy = 1, string labelFormat = "#")
        {
            this.MyRangeMin = min;
            this.MyRangeMax = max;
            this.MyRangeChangeBy = rangeChangeBy;
            this.MyRangeLabelFormat = labelFormat;
            KMessageBox.RangeValue = currentValue;
            AsqrMenuItem buttonMinus = null;
            AsqrMenuItem buttonPlus = null;
            General.CreateButton("-", ref buttonMinus, new Action<CCMenuItem>(this.OnDecreaseButtonClick), new CCSize(this.ContentSize.Width / 4f - General.ButtonGap * 2f, this.MyScreenSize.Height / 8f - General.ButtonGap * 2f), 1f);
            General.CreateButton("+", ref buttonPlus, new Action<CCMenuItem>(this.OnIncreaseButtonClick), new CCSize(this.ContentSize.Width / 4f - General.ButtonGap * 2f, this.MyScreenSize.Height / 8f - General.ButtonGap * 2f), 1f);
            CCMenu menu = new CCMenu(new CCMenuItem[]
            {
                buttonMinus,
                buttonPlus
            });
            buttonMinus.Position = CCPoint.Zero;
            // The minus button sits at the row's left edge, and the plus button is pushed right so
            // its right edge lines up with the end of the row.
            buttonPlus.Position = new CCPoint(this.ContentSize.Width - buttonPlus.ContentSize.Width - General.ButtonGap * 2f, 0f);
            this.MyRangeLabel = new CCLabelBMFont(this.MyRangeLabelFormat.Replace("#", KMessageBox.RangeValue.ToString()), "Font.fnt");
            this.MyRangeLabel.Scale = 0.35f;
            this.MyRangeLabel.HorizontalAlignment = CCTextAlignment.Center;
            this.MyRangeLabel.Position = new CCPoint(this.ContentSize.Width / 2f, this.MyScreenSize.Height / 16f);
            menu.AddChild(this.MyRangeLabel);
            this.MyMenus.Add(menu);
            // Keeps MyButtons aligned with MyMenus. The picker's own buttons call the step
            // handlers, not OnButtonClick, so this null is never looked up.
            this.MyButtons.Add(null);
        }

        public void Show()
        {
            CCLabelBMFont titleLabel = this.CreateLabel(this.Title);
            titleLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
            titleLabel.Scale = 0.6f;
            // Centres the title horizontally and keeps its top 5 units below the top of the box,
            // using the scaled height.
            titleLabel.Position = new CCPoint(this.ContentSize.Width / 2f, this.ContentSize.Height - 5f - titleLabel.Scale * titleLabel.ContentSize.Height / 2f);
            this.AddChild(titleLabel);
            CCLabelBMFont messageLabel = this.CreateLabel(this.Message);
            messageLabel.Scale = 0.4f;
            // With a centre anchor, adding half the scaled width to 5 puts the message's left edge
            // 5 units in from the box's left side.
            messageLabel.Position = new CCPoint(5f + messageLabel.Scale * messageLabel.ContentSize.Width / 2f, this.ContentSize.Height - titleLabel.ContentSize.Height * 1.5f);
            this.AddChild(messageLabel);

            // Copies MenuManager's items into this box before clearing them, so only this dialog's
            // buttons take part in navigation while it is shown.
            this.MenuItems.Clear();
            foreach (System.Collections.Generic.KeyValuePair<AsqrMenuItem, MenuManagerItem> item in MenuManager.MenuItems)
            {
                this.MenuItems.Add(item.Key, item.Value);
            }
            this.CurrentItem = MenuManager.CurrentItem;
            this.BackItem = MenuManager.BackItem;
            MenuManager.MenuItems.Clear();
            MenuManager.BackItem = null;
            MenuManager.SetCurrentItem(null, true);

            float yPos = General.ButtonGap;
            // Lays rows out from the bottom, starting with the last one added, so the first one
            // added ends up on top. Each row rises by its first child's height plus two gaps. With
            // a gap of 10 and rows 60 high, the last row sits at 10 and the one before it at 90.
            for (int i = this.MyMenus.Count - 1; i >= 0; i--)
            {
                CCMenu menu = this.MyMenus[i];
                menu.Position = new CCPoint(General.ButtonGap, yPos);
                yPos += menu.Children[0].ContentSize.Height + General.ButtonGap * 2f;
                this.AddChild(this.MyMenus[i]);

                // Keyboard and pad navigation is only wired up on non-mobile builds. The neighbour
                // links follow list order, so the previous item is the one drawn above. The
                // picker's null placeholder gets no entry (a dictionary key cannot be null).
                if (!General.IsMobile && this.MyButtons[i] != null)
                {
                    AsqrMenuItem currItem = this.MyButtons[i];
                    AsqrMenuItem prevItem = (i > 0) ? this.MyButtons[i - 1] : null;
                    AsqrMenuItem nextItem = (i < this.MyButtons.Count - 1) ? this.MyButtons[i + 1] : null;
                    MenuManagerItem item = new MenuManagerItem(currItem, null, null, prevItem, nextItem);
                    MenuManager.MenuItems.Add(currItem, item);
                    if (i == this.MyCancelIndex)
                    {
                        MenuManager.BackItem = item;
                    }
                    if (i == this.MyDefaultIndex)
                    {
                        MenuManager.SetCurrentItem(item, true);
                    }
                }
            }

            CCScene scene = CCDirector.SharedDirector.RunningScene;
            // The scene is paused before this box is added to it, so the box and its slide action
            // keep running.
            this.PauseRecursiveAllChildren(scene);
            // Starts one box height above the top of the screen, centred horizontally, then eases
            // down to the vertical centre over a quarter second.
            this.Position = new CCPoint((this.MyScreenSize.Width - this.ContentSize.Width) / 2f, this.MyScreenSize.Height + this.ContentSize.Height);
            scene.AddChild(this, int.MaxValue);
            this.RunAction(new CCEaseSineIn(new CCMoveTo(0.25f, new CCPoint(this.PositionX, (this.MyScreenSize.Height - this.ContentSize.Height) / 2f))));
            // Runs MenuManager.Update each frame through the Update override, while the scene
            // below stays paused.
            this.ScheduleUpdate();
            KMessageBox.IsShown = true;
        }

        private void OnButtonClick(CCNode sender)
        {
            this.Visible = false;
            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
            }
            // Clears the dialog's own entries and focus before the saved navigation state is put
            // back.
            MenuManager.MenuItems.Clear();
            MenuManager.BackItem = null;
            MenuManager.SetCurrentItem(null, true);
            MenuManager.MenuItems.Clear();
            foreach (System.Collections.Generic.KeyValuePair<AsqrMenuItem, MenuManagerItem> item in this.MenuItems)
            {
                MenuManager.MenuItems.Add(item.Key, item.Value);
            }
            this.MenuItems.Clear();
            MenuManager.BackItem = this.BackItem;
            MenuManager.SetCurrentItem(this.CurrentItem, true);

            CCScene scene = CCDirector.SharedDirector.RunningScene;
            this.ResumeRecursiveAllChildren(scene);

            // The index must be read before RemoveFromParentAndCleanup, because the Cleanup
            // override clears MyButtons.
            int selectedIndex = this.MyButtons.IndexOf((AsqrMenuItem)sender);
            this.UnscheduleUpdate();
            this.RemoveFromParentAndCleanup(true);
            // Cleared before the callback runs, so the callback may show another box.
            KMessageBox.IsShown = false;
            if (KMessageBox.Callback != null)
            {
                KMessageBox.Callback.OnMessageBoxButtonClick(selectedIndex);
            }
        }

        private void OnDecreaseButtonClick(CCNode sender)
        {
            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
            }
            // A step is taken only if the result stays within range, and the value is not clamped.
            // With min 0, value 1 and step 2, the value stays 1.
            if (KMessageBox.RangeValue - this.MyRangeChangeBy >= this.MyRangeMin)
            {
                KMessageBox.RangeValue -= this.MyRangeChangeBy;
                this.MyRangeLabel.SetString(this.MyRangeLabelFormat.Replace("#", KMessageBox.RangeValue.ToString()));
            }
        }

        private void OnIncreaseButtonClick(CCNode sender)
        {
            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
            }
            // The same rule applies going up. With max 10, value 9 and step 2, the value stays 9.
            if (KMessageBox.RangeValue + this.MyRangeChangeBy <= this.MyRangeMax)
            {
                KMessageBox.RangeValue += this.MyRangeChangeBy;
                this.MyRangeLabel.SetString(this.MyRangeLabelFormat.Replace("#", KMessageBox.RangeValue.ToString()));
            }
        }

        public override void Update(float time)
        {
            MenuManager.Update(time);
        }

        private CCLabelBMFont CreateLabel(string text)
        {
            // Sets a centre anchor, a default scale and a screen-centre position. Show then
            // overrides the scale and position of both labels.
            return new CCLabelBMFont(text, "Font.fnt")
            {
                AnchorPoint = new CCPoint(0.5f, 0.5f),
                Scale = 0.5f,
                Position = new CCPoint(this.MyScreenSize.Width / 2f, this.MyScreenSize.Height / 2f)
            };
        }

        /// <summary>
        /// Depth-first walk that pauses the scheduler and actions of the node and every node
        /// beneath it.
        /// </summary>
        private void PauseRecursiveAllChildren(CCNode singleNode)
        {
            singleNode.PauseSchedulerAndActions();
            int i = 0;
            while (i < singleNode.ChildrenCount)
            {
                this.PauseRecursiveAllChildren(singleNode.Children[i]);
                i++;
            }
        }

        private void ResumeRecursiveAllChildren(CCNode singleNode)
        {
            // Mirror of the pause walk, resuming the node and every node beneath it.
            singleNode.ResumeSchedulerAndActions();
            int i = 0;
            while (i < singleNode.ChildrenCount)
            {
                this.ResumeRecursiveAllChildren(singleNode.Children[i]);
                i++;
            }
        }

        public override void Cleanup()
        {
            // Empties the rows and resets IsShown, which also covers a box removed without a
            // button click.
            this.MyMenus.Clear();
            this.MyButtons.Clear();
            KMessageBox.IsShown = false;
            base.Cleanup();
        }
    }
}
