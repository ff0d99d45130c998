/*
 * Edits one lesson hotspot through a Unity UI panel. SetHotspot copies the hotspot into the
 * inputs, dropdowns and toggles using the no-notify setters. The listeners registered in OnEnable
 * write user edits back to the hotspot or through EditLessonService. The hotspot and its slide id
 * are the state these handlers share, and a null hotspot disables all seven controls. The actions
 * dropdown layout built in SetHotspot (no action, one entry per slide in lesson order, finish
 * lesson) is decoded by index in OnActionChanged, so the two must change together.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
namespace Obletro.Creator.Hotspots
{
    public class SimpleHotspotDetails : MonoBehaviour
    {
        /// <summary>
        /// Raised after the name, visual or start time of the hotspot is written; action changes go
        /// only through editLessonService and do not raise it here.
        /// </summary>
        public event Action HotspotChanged;

        /// <summary>
        /// Null after SetHotspot(null); the handlers dereference it without a check and are reached
        /// only through controls that SetHotspot enables for a non-null hotspot.
        /// </summary>
        protected Obletro.Lessons.Hotspots.Hotspot editingHotspot;

        [SerializeField] private TMP_InputField titleInput;

        [SerializeField] private TMP_InputField textInput;

        [SerializeField] private TMP_Dropdown imageDropdown;

        [SerializeField] private TMP_InputField timeInput;

        [SerializeField] private TMP_Dropdown actionsDropdown;

        /// <summary>
        /// The two toggles act as a pair kept opposite each other by their handlers, and they
        /// choose between a text and an image visual.
        /// </summary>
        [Header("Toggles")] [SerializeField] private Toggle textToggle;

        [SerializeField] private Toggle imageToggle;

        [Inject] protected EditLessonService editLessonService;

        /// <summary>
        /// Slide that owns the hotspot; passed to every action call and used to label its own entry
        /// in the actions dropdown.
        /// </summary>
        protected Guid slideId;

        /// <summary>
        /// Only no-notify setters are used for dropdowns and toggles, so loading a hotspot does not
        /// run the change handlers and write the values straight back.
        /// </summary>
        public virtual void SetHotspot(Guid slideId, Obletro.Lessons.Hotspots.Hotspot hotspot)
        {
            editingHotspot = hotspot;
            this.slideId = slideId;

            var enableUi = hotspot != null;

            titleInput.interactable = enableUi;
            textInput.interactable = enableUi;
            timeInput.interactable = enableUi;
            imageDropdown.interactable = enableUi;
            textToggle.interactable = enableUi;
            imageToggle.interactable = enableUi;
            actionsDropdown.interactable = enableUi;

            if (!enableUi)
            {
                titleInput.text = string.Empty;
                timeInput.text = string.Empty;
                textInput.text = string.Empty;

                imageDropdown.SetValueWithoutNotify(-1);
                imageDropdown.gameObject.SetActive(false);
                textInput.gameObject.SetActive(true);
                return;
            }

            titleInput.text = hotspot.Name;
            timeInput.text = SecondsToString(hotspot.TimeStart);

            // Rebuilt on every call so that entry i + 1 lines up with Slides[i] as the lesson
            // stands now.
            actionsDropdown.options.Clear();
            actionsDropdown.options.Add(new TMP_Dropdown.OptionData("Geen actie"));
            actionsDropdown.options.AddRange(editLessonService.EditingLesson.Slides.Select(slide =>
                new TMP_Dropdown.OptionData(slide.Id == slideId ? $"Ga naar {slide.Name} (Deze slide)" : $"Ga naar {slide.Name}")));
            actionsDropdown.options.Add(new TMP_Dropdown.OptionData("Ga naar einde les"));

            // Starts at "no action"; a later matching action in the list overwrites an earlier
            // one. A ChangeSlide to the slide at index 2 selects entry 3, and an unknown slide id
            // gives FindIndex -1, so entry 0.
            actionsDropdown.SetValueWithoutNotify(0);
            foreach (var action in hotspot.Action)
            {
                if (action.Type == HotspotActionType.ChangeSlide)
                {
                    var changeSlideAction = action as ChangeSlideAction;
                    var selectedSlide = editLessonService.EditingLesson.Slides.FindIndex(s => s.Id == changeSlideAction.SlideId);
                    actionsDropdown.SetValueWithoutNotify(selectedSlide + 1);
                }

                if (action.Type == HotspotActionType.FinishLesson)
                {
                    // Finish lesson is always the last entry; with 3 slides there are 5 options,
                    // so index 4.
                    actionsDropdown.SetValueWithoutNotify(actionsDropdown.options.Count - 1);
                }
            }

            // Options follow the order of SelectedPictures, which OnImageDropdownChanged relies on
            // when it indexes SelectedPictures.ToList().
            imageDropdown.options = editLessonService.SelectedPictures.Select(p => new TMP_Dropdown.OptionData(p.Name)).ToList();

            switch (hotspot.Visual.VisualType)
            {
                case HotspotVisualType.Image:
                    var imageVisual = hotspot.Visual as ImageHotspotVisual;
                    var selectedImage = editLessonService.SelectedPictures.ToList().FindIndex(s => s.FileName == imageVisual.Image);
                    imageDropdown.SetValueWithoutNotify(selectedImage);
                    
                    // When the stored file is not among the selected pictures, the first picture
                    // is chosen. OnImageDropdownChanged is called directly because
                    // SetValueWithoutNotify skips the listener, so the hotspot actually gets that
                    // file. With no pictures, the hotspot keeps its old image.
                    if (selectedImage < 0 && imageDropdown.options.Any())
                    {
                        imageDropdown.SetValueWithoutNotify(0);
                        OnImageDropdownChanged(0);
                    }

                    imageDropdown.gameObject.SetActive(true);
                    textInput.gameObject.SetActive(false);
                    
                    imageToggle.SetIsOnWithoutNotify(true);
                    textToggle.SetIsOnWithoutNotify(false);
                    
                    break;
                case HotspotVisualType.Text:
                    var textVisual = hotspot.Visual as TextHotspotVisual;
                    textInput.text = textVisual.Text;
                    imageDropdown.gameObject.SetActive(false);
                    textInput.gameObject.SetActive(true);
                    
                    imageToggle.SetIsOnWithoutNotify(false);
                    textToggle.SetIsOnWithoutNotify(true);
                    break;
                default:
                    // Toggles and visibility are left as the previous hotspot set them.
                    Debug.LogError($"Type {hotspot.Visual.VisualType} is missing");
                    break;
            }
        }

        /// <summary>
        /// Registration here is mirrored exactly in OnDisable, so re-enabling the panel does not
        /// add duplicate listeners; overrides need to call base to keep this.
        /// </summary>
        protected virtual void OnEnable()
        {
            titleInput.onEndEdit.AddListener(OnTitleChanged);
            textInput.onEndEdit.AddListener(OnTextChanged);
            timeInput.onEndEdit.AddListener(OnTimeChanged);
            actionsDropdown.onValueChanged.AddListener(OnActionChanged);
            textToggle.onValueChanged.AddListener(OnTextToggleChanged);
            imageToggle.onValueChanged.AddListener(OnImageToggleChanged);
            imageDropdown.onValueChanged.AddListener(OnImageDropdownChanged);
        }

        protected virtual void OnDisable()
        {
            titleInput.onEndEdit.RemoveListener(OnTitleChanged);
            textInput.onEndEdit.RemoveListener(OnTextChanged);
            timeInput.onEndEdit.RemoveListener(OnTimeChanged);
            actionsDropdown.onValueChanged.RemoveListener(OnActionChanged);
            textToggle.onValueChanged.RemoveListener(OnTextToggleChanged);
            imageToggle.onValueChanged.RemoveListener(OnImageToggleChanged);
            imageDropdown.onValueChanged.RemoveListener(OnImageDropdownChanged);
        }

        /// <summary>
        /// Minutes are not capped: 3600 gives "60:00", which the pattern in OnTimeChanged rejects.
        /// </summary>
        protected string SecondsToString(float time)
        {
            if (time < 0)
            {
                time = 0;
            }

            // Rounded to whole seconds first, e.g. 125.4 gives "02:05" and 59.6 gives "01:00".
            time = Mathf.Round(time);
            return Mathf.FloorToInt(time / 60).ToString("00") + ":" + Mathf.RoundToInt(time % 60).ToString("00");
        }

        /// <summary>
        /// Lets subclasses raise HotspotChanged, since an event can only be invoked from its
        /// declaring class.
        /// </summary>
        protected void TriggerChangedEvents()
        {
            HotspotChanged?.Invoke();
        }

        /// <summary>
        /// Valid only while the visual is an ImageHotspotVisual, which holds while the image
        /// dropdown is the visible control.
        /// </summary>
        private void OnImageDropdownChanged(int newValue)
        {
            (editingHotspot.Visual as ImageHotspotVisual).Image = editLessonService.SelectedPictures.ToList()[newValue].FileName;
            TriggerChangedEvents();
        }

        /// <summary>
        /// The other toggle is set without notify, so one click runs UpdateHotspotVisualType once.
        /// </summary>
        private void OnTextToggleChanged(bool newValue)
        {
            imageToggle.SetIsOnWithoutNotify(!newValue);
            UpdateHotspotVisualType();
        }

        private void OnImageToggleChanged(bool newValue)
        {
            textToggle.SetIsOnWithoutNotify(!newValue);
            UpdateHotspotVisualType();
        }

        /// <summary>
        /// Replaces the visual object. The text input is only hidden when switching to image, not
        /// cleared, so switching back restores its text from textInput.
        /// </summary>
        private void UpdateHotspotVisualType()
        {
            if (textToggle.isOn)
            {
                imageDropdown.gameObject.SetActive(false);
                textInput.gameObject.SetActive(true);
                editingHotspot.Visual = new TextHotspotVisual()
                {
                    Text = textInput.text
                };
                HotspotChanged?.Invoke();
            }
            else
            {
                imageDropdown.gameObject.SetActive(true);
                textInput.gameObject.SetActive(false);
                editingHotspot.Visual = new ImageHotspotVisual()
                {
                    Image = editLessonService.SelectedPictures.FirstOrDefault()?.FileName ?? string.Empty
                };
            }

            HotspotChanged?.Invoke();
        }

        private void OnTitleChanged(string newTitle)
        {
            editingHotspot.Name = newTitle;

            HotspotChanged?.Invoke();
        }

        private void OnTextChanged(string newText)
        {
            (editingHotspot.Visual as TextHotspotVisual).Text = newText;

            HotspotChanged?.Invoke();
        }

        /// <summary>
        /// Accepts whole seconds or m:ss / mm:ss with minutes up to 59. For example, "90" becomes
        /// "01:30" and is stored as 90, while "5:07" is stored as 307. Anything else redisplays the
        /// stored TimeStart without changing it.
        /// </summary>
        private void OnTimeChanged(string newTime)
        {
            if (int.TryParse(newTime, out var number))
            {
                newTime = SecondsToString(number);
            }

            var regex = new Regex(@"^[0-5]?\d:[0-5]\d$");
            var match = regex.Match(newTime);

            if (match.Success)
            {
                timeInput.text = newTime;

                // Minutes times 60 plus seconds; the pattern guarantees both parts parse.
                var newTimeValue = float.Parse(newTime.Split(":")[0]) * 60 + float.Parse(newTime.Split(":")[1]);
                editingHotspot.TimeStart = newTimeValue;
                HotspotChanged?.Invoke();
            }
            else
            {
                // If not valid, set to old time
                timeInput.text = SecondsToString(editingHotspot.TimeStart);
            }
        }

        /// <summary>
        /// Both action types are removed before any new one is added, so picking an entry replaces
        /// the earlier choice, and "no action" just leaves them removed.
        /// </summary>
        private void OnActionChanged(int index)
        {
            editLessonService.RemoveHotspotAction(slideId, editingHotspot.Id, HotspotActionType.ChangeSlide);
            editLessonService.RemoveHotspotAction(slideId, editingHotspot.Id, HotspotActionType.FinishLesson);

            if (index == 0)
            {
                // Do nothing
                return;
            }

            if (index == actionsDropdown.options.Count - 1)
            {
                editLessonService.AddFinishLessonAction(slideId, editingHotspot.Id);
                return;
            }

            // The middle entries are offset by the leading "no action"; with 3 slides, index 2
            // targets Slides[1].
            var slide = editLessonService.EditingLesson.Slides[index - 1];
            editLessonService.AddChangeSlideAction(slideId, editingHotspot.Id, slide.Id); 
        }
    }
}
