/*
 * Fills in a room-type floor button on the world map: floor name, room count, clear mark,
 * background, two min-to-max ranges, a row of stars for completed challenges and a difficulty row
 * in half steps. The setters clamp negative input to zero before writing to the Text and Image
 * references set in the Inspector. A select sound is hooked up in Start.
 */
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

namespace WorldMapScene {
	public class FloorButtonRoom : FloorButtonBase {

		//Unity参照用
		[SerializeField]
		[NotNull]
		[Header("GameObjects")]
		private Image m_imageButtonCover;

		[SerializeField]
		[NotNull]
		private Text m_textFloorName;

		[SerializeField]
		[NotNull]
		private Text m_textMagicaNum;

		[SerializeField]
		[NotNull]
		private Text m_textTresureNum;

		[SerializeField]
		[NotNull]
		private Text m_textRoomNum;

		[SerializeField]
		[NotNull]
		private GameObject m_objClearMark;

		[SerializeField]
		[NotNull]
		private Image m_imageBattleBG;

		[SerializeField]
		[NotNull]
		private Image[] m_imageChallangeIcons = new Image[3];

		[SerializeField]
		[NotNull]
		private Image[] m_imageDifficulty;

		[SerializeField]
		[NotNull]
		[Header("Assets")]
		private Sprite m_spriteChallangeCompCover;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteChallangeNotCompCover;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteAssetStarOn;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteAssetStarOff;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteDifficultyFull;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteDifficultyHalf;

		[SerializeField]
		[NotNull]
		private Sprite m_spriteDifficultyEmpty;

		//------------------------------------

		private void Start() {
			base.Start();

			// Runs after the base setup, so the select sound is added to whatever the base
			// registers.
			AddSelectEvent(delegate {
				SoundPlayer.PlaySe("SD_QUIZ_SELECT");
			});
		}

		//------------------------------------
		//公開関数

		public void SetMagicaNum(int min, int max) {
			// Clamps both ends to zero or more but does not swap them: (-3, 5) shows "0～5", and
			// (7, 2) shows "7～2".
			min = UtilsMath.Clamp(min, 0, int.MaxValue);
			max = UtilsMath.Clamp(max, 0, int.MaxValue);
			m_textMagicaNum.text = string.Format("{0}～{1}", min, max);
		}

		public void SetTresureNum(int min, int max) {
			min = UtilsMath.Clamp(min, 0, int.MaxValue);
			max = UtilsMath.Clamp(max, 0, int.MaxValue);
			m_textTresureNum.text = string.Format("{0}～{1}", min, max);
		}

		public void SetChallangeCompleteNum(int num) {
			// With three icons, num 2 lights the first two stars and keeps the not-complete cover;
			// num 5 clamps to 3, lights all three and switches to the complete cover.
			num = UtilsMath.Clamp(num, 0, m_imageChallangeIcons.Length);

			for(int i = 0; i < m_imageChallangeIcons.Length; i++) {
				//クリアしているチャレンジの数だけ、スプライトを黄色スターに差し替え
				if(i < num) {
					m_imageChallangeIcons[i].sprite = m_spriteAssetStarOn;
				}
				else {
					m_imageChallangeIcons[i].sprite = m_spriteAssetStarOff;
				}
			}

			if(m_imageChallangeIcons.Length <= num) {
				//全てのチャレンジクリアなら
				m_imageButtonCover.sprite = m_spriteChallangeCompCover;
			}
			else {
				m_imageButtonCover.sprite = m_spriteChallangeNotCompCover;
			}
		}

		public void SetRoomNum(int value) {
			m_textRoomNum.text = UtilsMath.Clamp(value, 0, int.MaxValue).ToString();
		}

		public void SetFloorName(string value) {
			m_textFloorName.text = value;
		}

		public void SetClear(bool value) {
			m_objClearMark.SetActive(value);
		}

		public void SetBGImage(Sprite sprite) {
			m_imageBattleBG.sprite = sprite;
		}

		public void SetDifficulty(uint difficultyNo) {
			// The cast turns uint values above int.MaxValue into negative numbers, which the clamp
			// below brings back to 0.
			int difficulty = (int)difficultyNo;

			//難易度星の最大数
			int DIFF_STAR_MAX = m_imageDifficulty.Length * 2;
			if(difficulty < 0 || DIFF_STAR_MAX < difficulty) {
				difficulty = UtilsMath.Clamp(difficulty, 0, DIFF_STAR_MAX);
			}

			// Each image holds two steps. With three images and difficulty 5, 5 / 2 is 2, so stars
			// 0 and 1 are full and star 2 is half because 5 % 2 is 1; difficulty 6 fills all
			// three.
			for(int i = 0; i < m_imageDifficulty.Length; i++) {
				//塗りつぶされている星を探して、スプライトを変更する
				if(i < difficulty / 2) {
					//完全に塗りつぶされている星
					m_imageDifficulty[i].sprite = m_spriteDifficultyFull;
				}
				else if(i == difficulty / 2 && 0 != difficulty % 2) {
					//半分だけ塗りつぶされている星
					m_imageDifficulty[i].sprite = m_spriteDifficultyHalf;
				}
				else {
					m_imageDifficulty[i].sprite = m_spriteDifficultyEmpty;
				}
			}
		}

		//------------------------------------
	}
}
