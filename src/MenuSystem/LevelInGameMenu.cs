/*
 * Drives the in-game HUD for level mode: it shows the remaining piece count, a colored piece icon,
 * the level number and a three-step star progress bar, and it opens the pause popup. Score-manager
 * and animation events stay subscribed from Start to OnDestroy. Bus events for reached lines,
 * tutorial steps and piece input are subscribed only between OnBeforeAppear and OnAfterDisappear.
 * OnPieceCountChanged stores the target count that OnInputPieceCountChanged later compares input
 * against. Each reached line spawns a pooled star that flies along a quadratic Bezier curve to the
 * progress bar, then fills the bar and pulses it with confetti.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Entitas;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;

using BrataRen.PaintTower.Analytics;
using BrataRen.PaintTower.Bus;
using BrataRen.PaintTower.Entitas;

namespace BrataRen.MenuSystem
{
    public class LevelInGameMenu : Menu
    {
        public Button pause;
        public TextMeshProUGUI pieceCount;

        public TextMeshProUGUI level;
        public Image starProgress;
        public ParticleSystem confetti;

        public Image pieceCountOkImage;
        public Image pieceCountTooMuchImage;
        public Image pieceDrop;

        public CanvasGroup canvasGroup;

        /// <summary>
        /// Target piece count last reported by the score manager; OnInputPieceCountChanged measures
        /// the player's input against it.
        /// </summary>
        private int activeInputCount;

        private void Start()
        {
            pause.onClick.AddListener(OnClickPauseButton);

            GameServices.ScoreManager.OnPieceCountChanged += OnPieceCountChanged;
            GameServices.AnimationManager.OnAnimationStateChanged += OnAnimationStateChanged;
            // Called once by hand so the display and activeInputCount match the current count
            // before any change event fires.
            OnPieceCountChanged(GameServices.ScoreManager.PieceCount);
        }

        private void OnDestroy()
        {
            pause.onClick.RemoveAllListeners();

            GameServices.ScoreManager.OnPieceCountChanged -= OnPieceCountChanged;
            GameServices.AnimationManager.OnAnimationStateChanged -= OnAnimationStateChanged;
            // The bus handlers are removed here too, so they do not stay subscribed if the menu is
            // destroyed while it is still shown.
            SimpleBus.UnSubscribeGameEvent(GameEvent.LINE_REACHED, OnLineReached);
            SimpleBus.UnSubscribeGameEvent(GameEvent.TUTORIAL, OnTutorialStep);
            SimpleBus.UnSubscribeGameEvent(GameEvent.TUTORIAL_DONE, OnTutorialDone);
            SimpleBus.UnSubscribeGameEvent(GameEvent.PIECE_COUNT, OnInputPieceCountChanged);
        }

        protected override void OnAfterAppear()
        {
            // The banner is requested only when no show request is already pending, while an
            // interstitial is prepared on every appearance.
            if (!GameServices.AdManager.IsBannerShowRequested())
            {
                GameServices.AdManager.ShowBanner();
            }
            GameServices.AdManager.PrepareInterstitial();

            UpdateUI();
        }

        protected override void OnBeforeAppear()
        {
            base.OnBeforeAppear();

            pieceCount.gameObject.SetActive(true);
            pieceCountOkImage.gameObject.SetActive(false);
            pieceCountTooMuchImage.gameObject.SetActive(false);

            pieceDrop.color = PieceColorUtil.GetPieceColor(GameServices.TowerDataManager.GetPieceColorIndex());
            pieceCount.text = GameServices.ScoreManager.PieceCount.ToString();

            // Star progress starts empty on each appearance; OnLineReached fills it later.
            starProgress.fillAmount = 0;
            level.text = Pools.sharedInstance.game.level.levelId.ToString();

            // Paired with the unsubscriptions in OnAfterDisappear, so these bus events reach the
            // menu only while it is on screen.
            SimpleBus.SubscribeGameEvent(GameEvent.LINE_REACHED, OnLineReached);
            SimpleBus.SubscribeGameEvent(GameEvent.TUTORIAL, OnTutorialStep);
            SimpleBus.SubscribeGameEvent(GameEvent.TUTORIAL_DONE, OnTutorialDone);
            SimpleBus.SubscribeGameEvent(GameEvent.PIECE_COUNT, OnInputPieceCountChanged);
        }

        protected override void OnAfterDisappear()
        {
            base.OnAfterDisappear();

            SimpleBus.UnSubscribeGameEvent(GameEvent.LINE_REACHED, OnLineReached);
            SimpleBus.UnSubscribeGameEvent(GameEvent.TUTORIAL, OnTutorialStep);
            SimpleBus.UnSubscribeGameEvent(GameEvent.TUTORIAL_DONE, OnTutorialDone);
            SimpleBus.UnSubscribeGameEvent(GameEvent.PIECE_COUNT, OnInputPieceCountChanged);
        }

        private void UpdateUI()
        {
            // While the tutorial is unfinished, the tutorial popup is shown and the HUD stops
            // taking input; OnTutorialStep and OnTutorialDone switch input back on.
            if (!GameServices.TutorialManager.IsTutorialDone())
            {
                menuManager.Present<TutorialPopup>(false);
                canvasGroup.interactable = false;
            }
        }

        private void OnClickPauseButton()
        {
            // Pause clicks are ignored once the game is over.
            if (Pools.sharedInstance.game.hasGameOver)
            {
                return;
            }

            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "pause"},
                {"screen", "ingame_menu"}
            });

            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);
            menuManager.Present<PausePopup>(false);
        }

        private void OnPieceCountChanged(int pieceCountValue)
        {
            // The piece icon color is refreshed on every count change from the tower data's
            // current color index.
            pieceDrop.color = PieceColorUtil.GetPieceColor(GameServices.TowerDataManager.GetPieceColorIndex());

            this.activeInputCount = pieceCountValue;
            pieceCount.text = pieceCountValue.ToString();
            pieceCount.gameObject.SetActive(true);
            pieceCountOkImage.gameObject.SetActive(false);
            pieceCountTooMuchImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Compares the player's input count with activeInputCount and picks one of four displays.
        /// "count" must hold a boxed int, or the unboxing cast throws. With a target of 5: input 0
        /// shows the full count from the score manager, 3 shows "2" remaining, 5 hides the number,
        /// shows the OK image and plays the success sound, and 7 hides the number and shows the
        /// too-much image.
        /// </summary>
        private void OnInputPieceCountChanged(Dictionary<string, object> data)
        {
            var pieceCountValue = (int) data["count"];
            var totalCount = this.activeInputCount;

            if (pieceCountValue == 0)
            {
                pieceCount.gameObject.SetActive(true);
                pieceCount.text = GameServices.ScoreManager.PieceCount.ToString();
                pieceCountOkImage.gameObject.SetActive(false);
                pieceCountTooMuchImage.gameObject.SetActive(false);
            }
            else if (pieceCountValue < totalCount)
            {
                pieceCount.gameObject.SetActive(true);
                pieceCount.text = (totalCount - pieceCountValue ).ToString();
                pieceCountOkImage.gameObject.SetActive(false);
                pieceCountTooMuchImage.gameObject.SetActive(false);
            }
            else if (pieceCountValue == totalCount) 
            {   
                // On an exact match the number is hidden and replaced by the OK image, and its
                // text is reset to the target.
                pieceCount.gameObject.SetActive(false);
                pieceCount.text = totalCount.ToString();
                pieceCountOkImage.gameObject.SetActive(true);
                pieceCountTooMuchImage.gameObject.SetActive(false);
                GameServices.Audio.PlayEffect("inputsuccess", 1.0f, 1.0f, false);
            
            }
            else if (pieceCountValue > totalCount) 
            {   
                pieceCount.gameObject.SetActive(false);
                pieceCount.text = totalCount.ToString();
                pieceCountOkImage.gameObject.SetActive(false);
                pieceCountTooMuchImage.gameObject.SetActive(true);
            
            }
        }

        /// <summary>
        /// Adds one star to the level component, then animates a pooled star from just inside the
        /// left screen edge, at the reported height, toward the progress bar. "posY" must hold a
        /// boxed float.
        /// </summary>
        private void OnLineReached(Dictionary<string, object> data)
        {
            var levelDataComponent = Pools.sharedInstance.game.level;
            Pools.sharedInstance.game.ReplaceLevel(levelDataComponent.levelId,levelDataComponent.starCount+1);

            float posY = (float) data["posY"];

            float leftBorderX = Util.GetBottomXBoundaryOfMainCamera();
            GameObject star = ObjectPool.GetInstance().GetObject("Star");
            star.transform.position = new Vector3(leftBorderX + 1f, posY, 0);
            star.SetActive(true);

            // The end point is the progress bar's position shifted down by the camera height plus
            // the tower height, less a fixed offset.
            var predefinedHeight = Camera.main.transform.position.y + Pools.sharedInstance.game.towerHeight.height;
            predefinedHeight -= 5.88f;
            Vector3 vectorEnd = new Vector3(starProgress.transform.position.x, starProgress.transform.position.y - predefinedHeight, starProgress.transform.position.z);
            // The control point bows the curve to the right and sits one unit below the star. The
            // int overload of Random.Range excludes its maximum, so the x offset is 2, 3 or 4.
            Vector3 controlPoint = new Vector3(star.transform.position.x + Random.Range(2, 5), star.transform.position.y - 1, star.transform.position.z);
            SceneAttachment.AttachCoroutine(LerpBezierPosition(star.transform, 1.2f, vectorEnd, controlPoint,
                star.transform.position));
        }

        private void OnTutorialStep(Dictionary<string, object> data)
        {
            // A tutorial step keeps the HUD disabled until the tutorial manager reports
            // completion.
            canvasGroup.interactable = GameServices.TutorialManager.IsTutorialDone();
        }

        private void OnTutorialDone(Dictionary<string, object> data)
        {
            canvasGroup.interactable = true;
        }

        /// <summary>
        /// Input is disabled while an animation runs. This handler, the tutorial handlers and
        /// UpdateUI all write the same flag, so the last call wins.
        /// </summary>
        private void OnAnimationStateChanged(bool isAnimationRunning)
        {
            canvasGroup.interactable = !isAnimationRunning;
        }

        /// <summary>
        /// Unity message sent when the app is paused or resumed; it pauses or resumes the analytics
        /// game-duration timer to match.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            var durationManager = ServiceLocator.Instance.GetService<AnalyticsReceiverProvider>().gameDuration;
            if (pause)
            {
                durationManager.PauseDuration();
            }
            else
            {
                durationManager.ContinueDuration();
            }
        }

        /// <summary>
        /// Quadratic Bezier built from repeated linear interpolation: t = 0 gives a, t = 1 gives c,
        /// and t = 0.5 gives 0.25a + 0.5b + 0.25c.
        /// </summary>
        public Vector3 Bezier(float t, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = Vector3.Lerp(a, b, t);
            Vector3 bc = Vector3.Lerp(b, c, t);
            return Vector3.Lerp(ab, bc, t);
        }

        /// <summary>
        /// Moves the transform over `time` seconds while t runs from 1 down to 0, so it starts at
        /// b3 (the star's spawn point) and ends at b1 (the progress-bar target). For a time of 1.2
        /// and a 0.1 s frame, the first step evaluates t = 1.1 / 1.2 ≈ 0.92.
        /// </summary>
        private IEnumerator LerpBezierPosition(Transform inputTransform, float time, Vector3 b1, Vector3 b2, Vector3 b3)
        {
            float originalTime = time;
            while (time > 0)
            {
                time -= Time.deltaTime;
                inputTransform.position = Bezier(time / originalTime, b1, b2, b3);
                yield return null;
            }

            // Places the star exactly on the target before it is deactivated.
            inputTransform.position = b1;

            inputTransform.gameObject.SetActive(false);
            // The fill uses the star count after the increment in OnLineReached; for example, 2
            // stars give 2 / 3 ≈ 0.67.
            starProgress.fillAmount = Pools.sharedInstance.game.level.starCount / 3f;
            // The bar's parent is enlarged by 30 percent, and LerpScale shrinks it back to unit
            // scale over 0.25 s, which gives a pulse.
            starProgress.gameObject.transform.parent.transform.localScale *= 1.3f;
            SceneAttachment.AttachCoroutine(LerpScale(starProgress.gameObject.transform.parent.transform, Vector3.one, 0.25f));
            confetti.Emit(50);
        }

        /// <summary>
        /// Interpolates from the scale at the start to targetScale as `time` counts down, then sets
        /// targetScale exactly.
        /// </summary>
        private IEnumerator LerpScale(Transform transform, Vector3 targetScale, float time)
        {
            Vector3 originalScale = transform.localScale;
            float originalTime = time;
            while (time > 0)
            {
                time -= Time.deltaTime;
                transform.localScale = Vector3.Lerp(targetScale, originalScale, time / originalTime);
                yield return null;
            }

            transform.localScale = targetScale;
        }
    }
}
