/*
 * Builds a scrolling list of buttons for levels 1 through 99 from pooled objects and keeps them
 * keyed by level id. Each button's lock state and star fill come from the level data manager, both
 * at creation and whenever a LEVEL_STAR event arrives. On appearance the list scrolls toward the
 * last level, and a button click stores the chosen level and starts level mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Entitas;
using BrataRen.Framework.SceneAttach;
using BrataRen.PaintTower.Bus;

namespace BrataRen.MenuSystem
{
    public class LevelsMenu : Menu
    {
        public Button close;

        public RectTransform content;
        public ScrollRect scrollRect;

        /// <summary>
        /// Maps a level id to its button; filled in Awake and refreshed by UpdateLevelButtons.
        /// </summary>
        private Dictionary<int, LevelButton> levelButtons;

        private void Awake()
        {
            levelButtons = new Dictionary<int, LevelButton>();
            Dictionary<int, PaintTower.LevelData> data = GameServices.LevelDataManager.GetLevelDatas();

            // The level data must contain every id from 1 to 99, since the indexer throws on a
            // missing key.
            for (int i = 1; i < 100; i++)
            {
                // lData is declared inside the loop, so each click lambda captures its own level
                // rather than the last one.
                var lData = data[i];
                var go = ObjectPool.GetInstance().GetObject("LevelButton");
                go.transform.SetParent(content, false);
                go.transform.localScale = Vector3.one;

                var lButton = go.GetComponent<LevelButton>();
                lButton.levelButton.onClick.AddListener(() => { OnClickLevelButton(lData.levelId); });
                lButton.levelText.text = lData.levelId.ToString();
                lButton.levelButton.interactable = lData.isUnlocked;
                // Star fill is stars out of three; for example, 2 stars give about 0.67.
                lButton.starFillImage.fillAmount = lData.starCount / 3f;
                lButton.UpdateButtonVisual();

                go.SetActive(true);

                levelButtons.Add(i, lButton);
            }
        }

        private void Start()
        {
            close.onClick.AddListener(OnClickCloseButton);

            SimpleBus.SubscribeGameEvent(GameEvent.LEVEL_STAR, UpdateLevelButtons);
            // Passes null because the handler ignores its event data; this syncs the buttons once
            // at start.
            UpdateLevelButtons(null);
        }

        private void OnDestroy()
        {
            close.onClick.RemoveAllListeners();
            // Clears listeners on every button under content, including the level-button lambdas
            // added in Awake.
            foreach (var btn in content.transform.GetComponentsInChildren<Button>())
            {
                btn.onClick.RemoveAllListeners();
            }

            SimpleBus.UnSubscribeGameEvent(GameEvent.LEVEL_STAR, UpdateLevelButtons);
        }

        protected override void OnAfterAppear()
        {
            base.OnAfterAppear();

            // Scrolls only when the last level id is above 9. The id is rounded down to a multiple
            // of 3, divided by 3 and by 33, and subtracted from 1, because a normalized position
            // of 1 is the top. For id 20: remainder 2, 18 / 3 / 33 ≈ 0.18, so the target is about
            // 0.82, and the duration is min(0.02 × 20, 0.2) = 0.2 s.
            if(GameServices.LevelDataManager.GetLastLevelId() > 9)
            {
                int checkPointRemainder = GameServices.LevelDataManager.GetLastLevelId() % 3;
                float anchorPosCheck = (GameServices.LevelDataManager.GetLastLevelId() - checkPointRemainder) / 3f / 33f;
                float time = Mathf.Min(0.02f * GameServices.LevelDataManager.GetLastLevelId(),0.2f);
                SceneAttachment.AttachCoroutine(LerpverticalNormalizedPosition(scrollRect, time, (1f- anchorPosCheck)));
            }
        }

        /// <summary>
        /// Moves from the current position to targetPos as `time` counts down, then sets targetPos
        /// exactly.
        /// </summary>
        private IEnumerator LerpverticalNormalizedPosition(ScrollRect rect, float time, float targetPos)
        {
            float originalPos = rect.verticalNormalizedPosition;
            float originalTime = time;
            while (time > 0)
            {
                time -= Time.deltaTime;
                rect.verticalNormalizedPosition = Mathf.Lerp(targetPos, originalPos, time / originalTime);
                yield return null;
            }
            rect.verticalNormalizedPosition = targetPos;
        }

        private void UpdateLevelButtons(Dictionary<string,object> data)
        {
            Dictionary<int, PaintTower.LevelData> levels = GameServices.LevelDataManager.GetLevelDatas();
            for (int i = 1; i < 100; i++)
            {
                var levelData = levels[i];
                levelButtons[i].levelButton.interactable = levelData.isUnlocked;
                levelButtons[i].starFillImage.fillAmount = levelData.starCount / 3f;
                levelButtons[i].UpdateButtonVisual();
            }
        }

        private void UpdateUI()
        {
            
        }
        
        private void OnClickLevelButton(int level)
        {
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "level_" + level},
                {"screen", "level_menu"}
            });

            // A star count of 0 is written together with the chosen level before level mode
            // starts.
            Pools.sharedInstance.game.ReplaceLevel(level, 0);
            
            PaintTower.Main.Instance.Play(PaintTower.GameMode.LEVEL);

            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);
            UpdateUI();
        }

        private void OnClickCloseButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);

            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "close"},
                {"screen", "level_menu"}
            });
            menuManager.Present<MainMenu>(false);
        }
    }
}
