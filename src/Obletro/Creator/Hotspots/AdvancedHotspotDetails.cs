/*
 * Extends the simple hotspot editor with fields for end time, position, rotation, scale and go-to
 * time, plus a pause/resume dropdown and an auto-activate toggle. SetHotspot copies a hotspot into
 * these controls without firing their events. After that, each handler parses its input and writes
 * it onto the base class's editingHotspot, or asks editLessonService to change the pause/resume
 * action, then calls TriggerChangedEvents. The numeric handlers rewrite their field from the
 * stored value, so rejected or clamped input shows what was actually kept.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Creator.Hotspots
{
    public class AdvancedHotspotDetails : SimpleHotspotDetails
    {
        [SerializeField] private TMP_InputField endTime;
        [SerializeField] private TMP_InputField positionX;
        [SerializeField] private TMP_InputField positionY;
        [SerializeField] private TMP_InputField rotation;
        [SerializeField] private TMP_InputField scale;
        [SerializeField] private TMP_InputField goToTime;
        [SerializeField] private TMP_Dropdown pauseResumeDropdown;
        [SerializeField] private Toggle autoActivated;

        /// <summary>
        /// The base call runs first. All controls can be edited only when a hotspot is given. With
        /// null, only the end time text is reset, and the other fields keep their old text but are
        /// locked.
        /// </summary>
        public override void SetHotspot(System.Guid slideId, Hotspot hotspot)
        {
            base.SetHotspot(slideId, hotspot);

            var enabled = (hotspot != null);
            endTime.interactable = enabled;
            positionX.interactable = enabled;
            positionY.interactable = enabled;
            rotation.interactable = enabled;
            scale.interactable = enabled;
            goToTime.interactable = enabled;
            pauseResumeDropdown.interactable = enabled;
            autoActivated.interactable = enabled;

            if (hotspot == null)
            {
                endTime.text = SecondsToString(0f);
                return;
            }

            endTime.text = SecondsToString(hotspot.TimeEnd);
            positionX.text = hotspot.PositionX.ToString();
            // Stored PositionY runs from -90 to 90 and is shown as 0 to 180, as OnPositionYChanged
            // shows it.
            positionY.text = (hotspot.PositionY + 90f).ToString();
            rotation.text = hotspot.Rotation.ToString();
            scale.text = (hotspot.Scale * 100f).ToString();
            // These are the defaults for the action-driven controls: a zero go-to time, dropdown
            // index 0 (no pause/resume action) and a locked go-to field. The loop below overrides
            // them from the hotspot's actions, and a later action of the same type overwrites an
            // earlier one.
            goToTime.text = SecondsToString(0f);
            autoActivated.isOn = hotspot.TriggerAutomatic;
            // Setting the value without notify keeps OnPauseResumeChanged from firing and calling
            // the service while values are only being loaded.
            pauseResumeDropdown.SetValueWithoutNotify(0);
            goToTime.interactable = false;

            foreach (var action in hotspot.Action)
            {
                switch (action.Type)
                {
                    case HotspotActionType.PauseResume:
                        var pause = action as PauseResumeAction;
                        // Index 1 is Pause true and index 2 is Pause false, the same mapping
                        // OnPauseResumeChanged uses when writing back.
                        pauseResumeDropdown.SetValueWithoutNotify(pause.Pause ? 1 : 2);
                        break;
                    case HotspotActionType.ChangeSlide:
                        var goTo = action as ChangeSlideAction;
                        goToTime.text = SecondsToString(goTo.Time);
                        // The go-to time can be edited only when a ChangeSlide action exists,
                        // because OnGoToTimeChanged has nowhere else to store it.
                        goToTime.interactable = true;
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            endTime.onEndEdit.AddListener(OnEndTimeChanged);
            positionX.onEndEdit.AddListener(OnPositionXChanged);
            positionY.onEndEdit.AddListener(OnPositionYChanged);
            rotation.onEndEdit.AddListener(OnRotationChanged);
            scale.onEndEdit.AddListener(OnScaleChanged);
            goToTime.onEndEdit.AddListener(OnGoToTimeChanged);
            pauseResumeDropdown.onValueChanged.AddListener(OnPauseResumeChanged);
            autoActivated.onValueChanged.AddListener(OnAutoActivatedChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            endTime.onEndEdit.RemoveListener(OnEndTimeChanged);
            positionX.onEndEdit.RemoveListener(OnPositionXChanged);
            positionY.onEndEdit.RemoveListener(OnPositionYChanged);
            rotation.onEndEdit.RemoveListener(OnRotationChanged);
            scale.onEndEdit.RemoveListener(OnScaleChanged);
            goToTime.onEndEdit.RemoveListener(OnGoToTimeChanged);
            autoActivated.onValueChanged.RemoveListener(OnAutoActivatedChanged);
            pauseResumeDropdown.onValueChanged.RemoveListener(OnPauseResumeChanged);
        }

        private void OnAutoActivatedChanged(bool newValue)
        {
            editingHotspot.TriggerAutomatic = newValue;
            TriggerChangedEvents();
        }

        /// <summary>
        /// A whole number is first passed through SecondsToString. The result, like any typed text,
        /// must then match minutes:seconds, with minutes 0–59 and two-digit seconds 00–59. For
        /// example, "2:30" gives 2 * 60 + 30 = 150 seconds.
        /// </summary>
        private void OnGoToTimeChanged(string newTime)
        {
            if (int.TryParse(newTime, out int n))
            {
                newTime = SecondsToString(n);
            }

            var regex = new Regex(@"^[0-5]?\d:[0-5]\d$");

            if (regex.Match(newTime).Success)
            {
                goToTime.text = newTime;
                var mins = float.Parse(newTime.Split(':')[0]);
                var secs = float.Parse(newTime.Split(':')[1]);
                var seconds = (mins * 60) + secs;

                // Only the first ChangeSlide action is updated. If there is none, nothing is
                // stored and no change event fires.
                var action = editingHotspot.Action.FirstOrDefault(a => a.Type == HotspotActionType.ChangeSlide);
                if (action != null)
                {
                    (action as ChangeSlideAction).Time = seconds;
                    TriggerChangedEvents();
                }
            }
            else
            {
                // Invalid text is replaced by the stored go-to time when an action exists; without
                // one, the typed text stays in the field.
                var action = editingHotspot.Action.FirstOrDefault(a => a.Type == HotspotActionType.ChangeSlide);
                if (action != null)
                {
                    goToTime.text = SecondsToString((action as ChangeSlideAction).Time);
                    TriggerChangedEvents();
                }
            }
        }

        /// <summary>
        /// Index 0 removes the pause/resume action, and 1 and 2 add one with Pause true or false.
        /// These changes go through editLessonService instead of editing the action list here.
        /// </summary>
        private void OnPauseResumeChanged(int index)
        {
            switch (index)
            {
                case 0:
                    editLessonService.RemoveHotspotAction(slideId, editingHotspot.Id, HotspotActionType.PauseResume);
                    break;
                case 1:
                    editLessonService.AddPauseResumeAction(slideId, editingHotspot.Id, true);
                    break;
                case 2:
                    editLessonService.AddPauseResumeAction(slideId, editingHotspot.Id, false);
                    break;
                default:
                    break;
            }
            TriggerChangedEvents();
        }

        private void OnPositionXChanged(string newValue)
        {
            // C# % keeps the sign of the dividend, so the stored value stays within (-360, 360).
            // For example, 400 becomes 40 and -400 becomes -40.
            if (float.TryParse(newValue, out float result))
            {
                editingHotspot.PositionX = result % 360f;
                TriggerChangedEvents();
            }
            positionX.text = editingHotspot.PositionX.ToString();
        }

        private void OnPositionYChanged(string newValue)
        {
            if (float.TryParse(newValue, out float result))
            {
                // The field takes 0 to 180 and stores the value shifted to -90 to 90. Entering 200
                // clamps to 180 and stores 90.
                editingHotspot.PositionY = Mathf.Clamp(result, 0f, 180f) - 90f;
                TriggerChangedEvents();
            }
            positionY.text = (editingHotspot.PositionY + 90f).ToString();
        }

        private void OnRotationChanged(string newValue)
        {
            if (float.TryParse(newValue, out float result))
            {
                // The sign is dropped before wrapping, so rotation is stored in [0, 360). For
                // example, -450 becomes 450 and then 90.
                editingHotspot.Rotation = System.Math.Abs(result) % 360f;
                TriggerChangedEvents();
            }
            rotation.text = editingHotspot.Rotation.ToString();
        }

        private void OnScaleChanged(string newValue)
        {
            if (float.TryParse(newValue, out float result))
            {
                // Scale is typed as a percentage and stored as a factor from 0.01 to 10 (1% to
                // 1000%). Entering 5000 stores 10 and shows 1000.
                editingHotspot.Scale = Mathf.Clamp(result / 100f, 0.01f, 10f);
                TriggerChangedEvents();
            }
            scale.text = (editingHotspot.Scale * 100f).ToString();
        }

        /// <summary>
        /// This uses the same parsing as OnGoToTimeChanged, but the result always goes to TimeEnd.
        /// Invalid text is replaced by the stored end time.
        /// </summary>
        private void OnEndTimeChanged(string newTime)
        {
            if (int.TryParse(newTime, out int n))
            {
                newTime = SecondsToString(n);
            }

            var regex = new Regex(@"^[0-5]?\d:[0-5]\d$");

            if (regex.Match(newTime).Success)
            {
                endTime.text = newTime;
                var mins = float.Parse(newTime.Split(':')[0]);
                var secs = float.Parse(newTime.Split(':')[1]);
                var seconds = (mins * 60) + secs;

                editingHotspot.TimeEnd = seconds;
                TriggerChangedEvents();
            }
            else
            {
                endTime.text = SecondsToString(editingHotspot.TimeEnd);
            }
        }
    }
}
