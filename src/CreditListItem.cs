/*
 * Builds one row of a credits list panel: a single centered label whose text, font and colour are
 * reset each time the panel fills the row. The panel makes rows through Creator and fills them
 * through onUpdate, which picks a style in TextColour by exact string match.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core.Imaging;
using Label = Sce.PlayStation.HighLevel.UI.Label;

namespace VelbeNix
{
	public class CreditListItem : ListPanelItem
	{
		
		public Label credit;
		public UIFont titleFont;//44
		public UIFont subTitleFont;//42
		public UIFont creditFont;//38
		
		public bool inlistOpp;
		public bool test;
		public int evenRank;
		
		/// <summary>
		/// Fonts and heights scale with CIConfig.VIEW_SCALE, and the label takes the item's width
		/// as it stands when the constructor runs.
		/// </summary>
		private void InitializeWidget ()
		{
			Height = 46f * CIConfig.VIEW_SCALE;

			titleFont = new UIFont("/Application/Resources/Fonts/font-Crystal.ttf", (int)(44f * CIConfig.VIEW_SCALE), FontStyle.Regular) ;
			subTitleFont = new UIFont (FontAlias.System, (int)(42f * CIConfig.VIEW_SCALE), FontStyle.Bold);
			creditFont = new UIFont (FontAlias.System, (int)(38f * CIConfig.VIEW_SCALE), FontStyle.Bold);
			credit = new Label ();
			credit.TextColor = new UIColor (1.0f, 1.0f, 0.0f, 1.0f);
			credit.Font = titleFont;
			credit.SetPosition (0, 0);
			credit.Anchors = Anchors.None;
			credit.Visible = true;
			credit.Height = 40f * CIConfig.VIEW_SCALE;
			credit.Width = Width;
			credit.HorizontalAlignment = HorizontalAlignment.Center;
		
			
			AddChildLast (credit);
			
			
		}

		
		/// <summary>
		/// Factory handed to ListPanel.SetListItemCreator.
		/// </summary>
		public static ListPanelItem Creator ()
		{
			return new CreditListItem ();
		}
		
		public CreditListItem ()
		{
			InitializeWidget ();
		}
		
		
		public void onUpdate (int number,string credit)
		{
			this.credit.Text = credit;



			// A fully transparent background, so nothing is drawn behind the text.
			this.credit.BackgroundColor = new UIColor(0f,0f,0f,0f);
			TextColour(credit);
		}
		
		/// <summary>
		/// Matches are exact and case-sensitive. The second check runs after the first, so role
		/// headings end with the subtitle font and blue text whatever the first branch set. The
		/// single | evaluates every comparison but gives the same result as ||.
		/// </summary>
		public void TextColour(string credit)
		{

			if (credit == "ZANYFRAME" | credit == "THE HARBOUR STUDIO (THS)" | credit == "SONY" | credit == "COMPUTER ENTERTAINMENT AMERICA" | credit == "PLAYSTATION MOBILE" | credit == "SPECIAL THANKS TO:") {
				this.credit.Font = titleFont;
				// UIColor channels run from 0 to 1, so values of 255 fall outside that range.
				this.credit.TextColor = new UIColor (255f, 255f, 255f, 1.0f);
			} else {
				this.credit.Font = creditFont;
				this.credit.TextColor = new UIColor (255f, 255f, 255f, 1.0f);
			}

			if (credit == "LEAD ENGINEERS" | credit == "ENGINEERS" | credit == "ART" | credit == "QA" | credit == "PRODUCTION") {
				this.credit.Font = subTitleFont;
				this.credit.TextColor = new UIColor (0f, 5f / 255f, 255f / 255f, 1.0f);
			} 

		}
	}
}
