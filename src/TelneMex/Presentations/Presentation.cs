/*
 * Holds one presentation's settings (length, font, volume, audio tracks and design templates) and
 * saves them, together with the slide list, as a JSON file in the presentation's folder. Current
 * creates a presentation with a fresh GUID on first access, until SetCurrentPresentation replaces
 * it. Load reads the file, applies FromJson and then runs the queued load listeners; CreateSlides
 * rebuilds the slides separately from the hashtable that Load returns. The timing members read and
 * change the SlideController objects held by SlidesManager.Instance, so those slides must exist
 * when the members are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelneMex.Audio;
using TelneMex.DesignTemplates;
using JetBrains.Annotations;
using UnityEngine;

namespace TelneMex.Presentations
{
    /// <summary>
    /// Represents the game presentations. see <ref cref="SetCurrentPresentation"/> for more.
    /// </summary>
    public class Presentation
    {
        private const string _SLIDES = "fvsl.json";

        private const string _DURATION_PROPERTY_NAME = "Duration";
        private const string _DESIGN_TEMPLATE_PROPERTY_NAME = "DesignTemplate";
        private const string _AUDIO_TRACKS_DATA_PROPERTY_NAME = "AudioTracksData";
        private const string _SOUNDS_VOLUME_PROPERTY_NAME = "SoundsVolume";

        /// <summary>
        /// Measured in seconds, the same unit as the slides' StartSlideTime; this value applies
        /// until a saved Duration is loaded.
        /// </summary>
        private const float _DEFAULT_PRESENTATION_LENGTH = 120;

        private float _presentationLength = _DEFAULT_PRESENTATION_LENGTH;

        /// <summary>
        /// Default data base template provider.
        /// </summary>
        [CanBeNull]
        private readonly IDictionary<string, DesignTemplate> _templateList = new Dictionary<string, DesignTemplate>();

        /// <summary>
        /// Set only by NotifyLoaded and never cleared, so after the first load AddLoadListener
        /// calls listeners at once.
        /// </summary>
        private bool _isLoaded;

        [CanBeNull]
        private readonly IList<Action<Presentation>> _loadListeners = new List<Action<Presentation>>();

        /// <summary>
        /// The currently loaded presentation.
        /// </summary>
        [CanBeNull]
        private static Presentation _currentPresentation;

        [CanBeNull]
        private DesignTemplate _pattern; // presentation template

        /// <summary>
        /// Create new basic presentation.
        /// </summary>
        /// <param name="uid">The presentation unique identifier.</param>
        public Presentation(string uid)
        {
            Id = uid;
            FontName = string.Empty;
            SoundsVolume = 1;
            AudioTracks = new AudioTracksData();
        }

        [NotNull]
        public static Presentation Current
        {
            get
            {
                // The getter creates and keeps a presentation with a random id on first use, so it
                // never returns null.
                var presentation = _currentPresentation;
                if (presentation == null)
                {
                    presentation = new Presentation(Guid.NewGuid().ToString());
                    _currentPresentation = presentation;
                }

                return presentation;
            }

            private set { _currentPresentation = value; }
        }

        public string FontName { get; set; }

        public Color TextColor { get; set; }

        public string Id { get; private set; }

        public float SoundsVolume { get; set; }

        /// <summary>
        /// Collection of audio tracks (sounds, music, starts).
        /// </summary>
        [NotNull]
        public AudioTracksData AudioTracks { get; private set; }

        /// <summary>
        /// Motion graphics template (default template for presentation).
        /// </summary>
        [NotNull]
        public DesignTemplate Pattern
        {
            get { return _pattern; }
            private set { _pattern = value; }
        }

        /// <summary>
        /// Get or set the presentation playback lenght.
        /// </summary>
        public float PresentationLength
        {
            get { return _presentationLength; }
            set
            {
                // Takes the last slide by Order among those on the timeline; Last throws if no
                // slide is on the timeline.
                SlideController maxSlide =
                    SlidesManager.Instance.SlideList
                        .OrderBy(slide => slide.Data.Order)
                        .Where(slide => slide.Data.IsOnTimeline)
                        .Last();

                float maxSlideBeginInSeconds = maxSlide.StartSlideTime;

                // WARNING:
                // _presentationLength should be not less than PresentationSoundLength, because 
                // in VideoPlayback editing we should see both: completed presentation animation and 
                // completed audio track. So, when presentation scene is player, it jumps to end of animation
                // and music could be playing till the end - thats why we could see hanging music (and scene)
                if ((value >= PresentationSoundLength - 0.001f) && (value >= maxSlideBeginInSeconds + 1.0f))
                {
                    _presentationLength = value;
                    maxSlide.DurationInSeconds = value - maxSlide.StartSlideTime;
                    maxSlide.PercentageDuration = ((maxSlide.DurationInSeconds) / _presentationLength);
                }
            }
        }

        /// <summary>
        /// Get full length of audios in presentation
        /// </summary>
        /// <returns>In secconds.</returns>
        public float PresentationSoundLength
        {
            get
            {
                // The extra 0 lets Max work with no tracks, returning 0. Tracks spanning 0+30 and
                // 10+40 give 50.
                float[] endsOfTheTracks = AudioTracks.Items
                    .Select(track => track.BeginFrom + track.Duration)
                    .Concat(new[] { 0f }).ToArray();
                return endsOfTheTracks.Max();
            }
        }

        public static void SetCurrentPresentation([NotNull] Presentation presenation)
        {
            Current = presenation;
        }

        /// <summary>
        /// Set percentage of slide. Will redistribute durations and start time of all other slides in Project.
        /// </summary>
        public void SetSlidePercentage(float percentage, int order)
        {
            // Slides are ordered by StartTime. Only the chosen slide's duration changes, and then
            // every start time is rebuilt back to back from 0. Example: a length of 100 with
            // slides of 30, 30 and 40, setting the second to 0.5, gives durations 30, 50 and 40
            // and starts 0, 30 and 80. The other durations are not rescaled. First throws if that
            // order is not on the timeline.
            List<SlideController> slidesOnTimeline =
                SlidesManager.Instance.SlideList
                    .Where(item => item.Data.IsOnTimeline)
                    .OrderBy(item => item.Data.StartTime)
                    .ToList();
            SlideController currentSlide = slidesOnTimeline.First(item => item.Data.Order == order);
            currentSlide.PercentageDuration = percentage;
            currentSlide.DurationInSeconds = PresentationLength * percentage;

            float slideLength = 0;
            foreach (SlideController slide in slidesOnTimeline)
            {
                slide.StartSlideTime = slideLength;
                slideLength += slide.DurationInSeconds;
            }
        }

        public static float GetSlidePercentageByOrder(int order)
        {
            // Searches all slides, including those not on the timeline.
            SlideController slide =
                SlidesManager.Instance.SlideList.FirstOrDefault(item => item.Data.Order == order);
            return slide.PercentageDuration;
        }

        /// <summary>
        /// The pattern is written whole, but FromJson restores it only by its Id through
        /// GetTemplateById, so it must also be in _templateList to come back as itself.
        /// </summary>
        private Hashtable ToJson()
        {
            Hashtable hashtable = new Hashtable
            {
                { _DURATION_PROPERTY_NAME, _presentationLength },
                { _AUDIO_TRACKS_DATA_PROPERTY_NAME, AudioTracks.ToJson()}
            };

            List<Hashtable> templateList = new List<Hashtable>();
            foreach (KeyValuePair<string, DesignTemplate> template in _templateList)
            {
                Hashtable templateData = new Hashtable();
                template.Value.ToObject(ref templateData);
                templateList.Add(templateData);
            }
            hashtable.Add("TemplateList", templateList);

            if (Pattern != null)
            {
                var patternJson = new Hashtable();
                Pattern.ToObject(ref patternJson);
                hashtable.Add(_DESIGN_TEMPLATE_PROPERTY_NAME, patternJson);
            }
            hashtable.Add(_SOUNDS_VOLUME_PROPERTY_NAME, SoundsVolume);
            return hashtable;
        }

        /// <summary>
        /// Every key is optional. A template entry whose Type fails to parse, whose creation
        /// throws, or whose Id is already present is logged and skipped, and the other entries
        /// still load.
        /// </summary>
        private void FromJson(IDictionary root)
        {
            if (root[_DURATION_PROPERTY_NAME] != null)
            {
                _presentationLength = float.Parse(root[_DURATION_PROPERTY_NAME].ToString());
            }

            if (root["TemplateList"] != null)
            {
                List<object> templateList = root["TemplateList"] as List<object>;
                foreach (object templateObject in templateList)
                {
                    Dictionary<string, object> dictData = templateObject as Dictionary<string, object>;
                    Hashtable hashtable = JSONUtils.FromDictionary(dictData);

                    try
                    {
                        // A missing Type becomes an empty string, which Enum.Parse rejects; that
                        // entry is then logged and skipped.
                        string baseTypeString = hashtable["Type"] == null ? string.Empty : hashtable["Type"].ToString();
                        PatternType type = (PatternType) Enum.Parse(typeof(PatternType), baseTypeString);                        
                        DesignTemplate template = DesignTemplateManager.Create(type);
                        template.FromObject(hashtable);
                        _templateList.Add(template.Id, template);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Initialize template list : " + ex.Message);
                    }
                }
            }

            if (root[_DESIGN_TEMPLATE_PROPERTY_NAME] != null)
            {
                Hashtable patternHashTable = JSONUtils.FromDictionary(root[_DESIGN_TEMPLATE_PROPERTY_NAME] as Dictionary<string, object>);
                // This must run after TemplateList is read so that the lookup can find the loaded
                // templates; an unknown Id gives the default template.
                Pattern = GetTemplateById(patternHashTable["Id"].ToString());
            }

            if (root.Contains(_AUDIO_TRACKS_DATA_PROPERTY_NAME))
            {
                if (AudioTracks == null)
                {
                    AudioTracks = new AudioTracksData();
                }
                AudioTracks.FromJson(JSONUtils.FromDictionary((Dictionary<string, object>)root[_AUDIO_TRACKS_DATA_PROPERTY_NAME]));
            }

            if (root.Contains(_SOUNDS_VOLUME_PROPERTY_NAME))
            {
                SoundsVolume = float.Parse(root[_SOUNDS_VOLUME_PROPERTY_NAME].ToString());
            }
        }

        /// <summary>
        /// Slides are written in Order, each as its own object plus its Data under
        /// CONTROLLER_SLIDE_DATA. The file goes to the presentation's root folder, and afterwards
        /// the undo change counter is reset.
        /// </summary>
        public void Save()
        {
            Hashtable json = ToJson();
            List<Hashtable> slides = new List<Hashtable>();
            if (SlidesManager.Instance != null)
            {
                IList<SlideController> slideControllers = SlidesManager.Instance.SlideList
                    .OrderBy(item => item.Data.Order).ToList();
                foreach (SlideController slide in slideControllers)
                {
                    Hashtable slideHahstable = new Hashtable();
                    slide.toObject(ref slideHahstable);
                    slideHahstable.Add("CONTROLLER_SLIDE_DATA", slide.Data);
                    slides.Add(slideHahstable);
                }
            }
            json.Add("SLIDE_LIST_DATA", slides);
            var str = JSONUtils.ToString(json);
            File.WriteAllText(Path.Combine(PresentationManager.GetPresentationRootPath(Id), _SLIDES), str);
            UndoController.ResetChangesCounter();
        }

        [CanBeNull]
        internal Hashtable Load()
        {
            // Returns null when the file is absent. Otherwise it returns the parsed hashtable,
            // which CreateSlides consumes to rebuild the slides.
            string slidesPath = Path.Combine(PresentationManager.GetPresentationRootPath(Id), _SLIDES);
            if (!File.Exists(slidesPath))
            {
                return null;
            }

            string datJson = File.ReadAllText(slidesPath);
            Hashtable result = JSONUtils.FromString(datJson);
                
            if (result != null)
            {
                FromJson(result);
            }

            // A missing file returns early without notifying the listeners.
            NotifyLoaded();

            return result;
        }

        public static void CreateSlides(Hashtable root)
        {
            if (root != null && root.ContainsKey("SLIDE_LIST_DATA"))
            {
                // Undo actions are turned off while slides are rebuilt, so loading does not record
                // undo steps; they are turned back on after the loop.
                UndoController.Instance.AllowToCreateActions = false;
                int count = 0;
                // Each item must hold "Slide", which holds "SlideData" and "ElementList"; a
                // missing key makes the indexer throw.
                foreach (object slideListItem in ((List<object>)root["SLIDE_LIST_DATA"]))
                {
                    Dictionary<string, object> composite = slideListItem as Dictionary<string, object>;
                    Dictionary<string, object> slide = composite["Slide"] as Dictionary<string, object>;
                    Dictionary<string, object> slideData = slide["SlideData"] as Dictionary<string, object>;
                    Hashtable hastable = JSONUtils.FromDictionary(slideData);
                    SlideData data = new SlideData();
                    data.fromObject(hastable);
                    SlideController controller = SlidesManager.Instance.AddSlide(data, string.Empty);

                    if (SlidesManager.OnSlideAdded != null)
                    {
                        // count is the slide's zero-based position in the saved list.
                        SlidesManager.OnSlideAdded(controller, count, false, false);
                    }

                    List<object> elementList = slide["ElementList"] as List<object>;
                    List<Hashtable> elements = new List<Hashtable>();
                    foreach (object elementListItem in elementList)
                    {
                        var elementDict = elementListItem as Dictionary<string, object>;
                        var elementTransformDict = elementDict["ElementTransform"] as Dictionary<string, object>;
                        var elementDataDict = elementDict["ElementData"] as Dictionary<string, object>;

                        var element = new Hashtable
                                      {
                                          { "ElementTransform", JSONUtils.FromDictionary(elementTransformDict) },
                                          { "ElementData", JSONUtils.FromDictionary(elementDataDict) }
                                      };
                        elements.Add(element);
                    }
                
                    Hashtable hashtable = new Hashtable();
                    hashtable.Add("ElementList", elements);
                    // Elements are repacked as hashtables under "ElementList" for
                    // InstantiateSlideElements; the thumbnail is requested only after they exist.
                    SlidesManager.Instance.InstantiateSlideElements(data, hashtable);
                    count++;

                    controller.RequestThumbnailRender();
                }
                UndoController.Instance.AllowToCreateActions = true;
            }
        }

        /// <summary>
        /// Provides callback of listener. Use it to ensure that method will be invoked even if
        /// presentation is already loaded at the moment of call.
        /// </summary>
        /// <param name="action">Action to call.</param>
        public void AddLoadListener([NotNull] Action<Presentation> action)
        {
            if (_isLoaded)
            {
                action.Invoke(this);
            }
            else
            {
                _loadListeners.Add(action);
            }
        }

        internal void NotifyLoaded()
        {
            // The flag is set before the loop, so a listener that calls AddLoadListener is invoked
            // at once rather than changing the list during the loop.
            _isLoaded = true;

            foreach (Action<Presentation> loadListener in _loadListeners)
            {
                loadListener.Invoke(this);
            }

            // Clearing the list means each queued listener runs at most once.
            _loadListeners.Clear();
        }

        internal void AddTemplate(DesignTemplate template, bool isDefault = false)
        {
            // The indexer replaces a template with the same Id, whereas FromJson's Add rejects a
            // duplicate.
            _templateList[template.Id] = template;
            if (isDefault)
            {
                Pattern = template;
            }
        }

        internal DesignTemplate GetTemplateById(string templateId)
        {
            DesignTemplate result;
            if (!_templateList.TryGetValue(templateId, out result))
            {
                // An unknown Id falls back to Constants.DEFAULT_DESIGN_TEMPLATE instead of
                // returning null.
                result = Constants.DEFAULT_DESIGN_TEMPLATE;
            }
            return result;
        }
    }
}
