/*
 * Three generic rows, told apart by their number of type parameters, each hold one button state's
 * settings: touch mode and visible settings, with collision added in the three- and four-parameter
 * forms and a text scale in the four-parameter form. The fields are readonly and set only by the
 * constructor, so a table of rows can be built once and indexed by state.
 */
namespace Thumbnail
{
	/// <summary>
	/// ボタン状態ごとの設定(タッチモード、コリジョン、表示設定)
	/// </summary>
	public class ButtonStateRow<TTouchMode, TCollision, TVisibleSettings>
	{
		public readonly TTouchMode touchMode;
		public readonly TCollision collision;
		public readonly TVisibleSettings visibleSettings;

		public ButtonStateRow(TTouchMode touchMode, TCollision collision, TVisibleSettings visibleSettings)
		{
			this.touchMode = touchMode;
			this.collision = collision;
			this.visibleSettings = visibleSettings;
		}
	}

	/// <summary>
	/// ボタン状態ごとの設定(タッチモード、コリジョン、テキスト拡大率、表示設定)
	/// </summary>
	public class ButtonStateRow<TTouchMode, TCollision, TScaleMoreText, TVisibleSettings>
	{
		/// <summary>
		/// Arguments go to the fields in order: touch mode, collision, text scale, visibility.
		/// </summary>
		public readonly TTouchMode touchMode;
		public readonly TCollision collision;
		public readonly TScaleMoreText scaleMoreText;
		public readonly TVisibleSettings visibleSettings;

		public ButtonStateRow(TTouchMode touchMode, TCollision collision, TScaleMoreText scaleMoreText, TVisibleSettings visibleSettings)
		{
			this.touchMode = touchMode;
			this.collision = collision;
			this.scaleMoreText = scaleMoreText;
			this.visibleSettings = visibleSettings;
		}
	}

	/// <summary>
	/// ボタン状態ごとの設定(タッチモード、表示設定)
	/// </summary>
	public class ButtonStateRow<TTouchMode, TVisibleSettings>
	{
		public readonly TTouchMode touchMode;
		public readonly TVisibleSettings visibleSettings;

		public ButtonStateRow(TTouchMode touchMode, TVisibleSettings visibleSettings)
		{
			this.touchMode = touchMode;
			this.visibleSettings = visibleSettings;
		}
	}
}
