/*
 * Runs the dressing game by spawning a DressPart holder and asking it for one clothing item at a
 * time. Answers come back through the holder's OnClotheClick event. The holder's ask event carries
 * the item's GameObject name, which _stuffSoundsMap turns into a voice clip name to play, and the
 * replay button repeats that clip. A right pick flies the item onto the matching Bubu piece, and
 * once the reward particles finish, EffectDone asks for the next item. After three items, holder
 * index 1 replaces the current holder, and finishing the holder whose Part is 1 ends the game.
 */
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Games
{
    public class DressBubuGame : CustomMainGameScript
    {
        /// <summary>
        /// Voice clips registered on the VOICE layer and looked up by name, so their names must
        /// match the values of _stuffSoundsMap.
        /// </summary>
        [SerializeField] private AudioClip[] _stuffAudioClips;
        [SerializeField] private AudioClip _goodFXClip;
        [SerializeField] private AudioClip _badFXClip;
        [SerializeField] private ParticleSystemCleaner _goodEffect;
        [SerializeField] private ParticleSystemCleaner _badEffect;
        [SerializeField] private GameObject _replaySoundButton;
        /// <summary>
        /// Pieces on Bubu that are turned on when the item with the same GameObject name is picked
        /// correctly.
        /// </summary>
        [SerializeField] private GameObject[] _bubuClothes;
        /// <summary>
        /// Holder prefabs instantiated by index: index 0 at start and index 1 for the second round.
        /// </summary>
        [SerializeField] private DressPart[] _dressPartsHolders;

        /// <summary>
        /// Maps an item's GameObject name to the name of its voice clip; an item name missing here
        /// makes HandleAskingClothe throw.
        /// </summary>
        private readonly Dictionary<string, string> _stuffSoundsMap = new Dictionary<string, string>();

        private SoundManager _sManager;

        private SoundClip _goodSound;
        private SoundClip _badSound;

        private Coroutine _blinkCoroutine;
        private DressPart _currentPart;
        /// <summary>
        /// Set from a correct pick until the next item is asked; while set, clicks and replays are
        /// ignored.
        /// </summary>
        private bool _lockEvents;

        private string _lastAskedSoundName;

        /// <summary>
        /// Wrong picks hidden during the current question, shown again once the next item is asked.
        /// </summary>
        private List<GameObject> badClothClicked;

        /// <summary>
        /// Which of the holder's three selected items to ask next; it is advanced after each
        /// successful ask, so after asking item 0 it holds 1.
        /// </summary>
        int bubuPartIndex;
        /// <summary>
        /// Keeps the reset of bubuPartIndex to 0 to a single time, at the end of the first holder.
        /// </summary>
        bool changedToRoundTwo;

        private void Start()
        {
            // Resets the shared sound manager before this game registers its clips under the SFX
            // and VOICE layers.
            SoundManager.reset();
            _sManager = SoundManager.getInstance();

            _goodSound = _sManager.addSound(_goodFXClip, "SFX");
            _badSound = _sManager.addSound(_badFXClip, "SFX");
            _sManager.addSounds(_stuffAudioClips, "VOICE");

            _stuffSoundsMap.Add("greenhat", "caciula verde");
            _stuffSoundsMap.Add("redhat", "caciula rosie");

            _stuffSoundsMap.Add("purplescarf", "esarfa mov");
            _stuffSoundsMap.Add("bluescarf", "esarfa albastra");

            _stuffSoundsMap.Add("blueglove", "manusi albastre");
            _stuffSoundsMap.Add("yellowglove", "manusi galbene");

            _stuffSoundsMap.Add("brownboots", "cizme maro");
            _stuffSoundsMap.Add("redboots", "cizme rosii");

            _stuffSoundsMap.Add("purplejacket", "geaca mov");
            _stuffSoundsMap.Add("greenjacket", "geaca verde");

            _stuffSoundsMap.Add("greypants", "pantaloni gri");
            _stuffSoundsMap.Add("yellowpants", "pantaloni galbeni");

            // Adds a mouse event component at runtime so the button reports its clicks to
            // ReplaySound.
            _replaySoundButton.AddComponent<MouseEventSystem>().MouseEvent += ReplaySound;
            bubuPartIndex = 0;
            ShowDressesForPart(0);
        }

        private void ReplaySound(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.CLICK && !_lockEvents)
            {
                PlaySound(_lastAskedSoundName);
            }
        }

        private void ShowDressesForPart(int partIndex)
        {
            // Wrong picks are tracked per holder, so the list starts empty for each new one.
            badClothClicked = new List<GameObject>();
            // The previous holder, with its items and handlers, is destroyed before the next one
            // is instantiated.
            if(_currentPart != null)
            {
                Destroy(_currentPart.gameObject);
            }
            _currentPart = Instantiate(_dressPartsHolders[partIndex]);
            _currentPart.gameObject.SetActive(true);
            // Handlers are attached before Ask because Ask raises OnAskDelegate during the call,
            // and the first item's voice is played from that handler.
            _currentPart.OnClotheClick += HandleClotheClick;
            _currentPart.OnAskDelegate += HandleAskingClothe;

            // Asks the item at bubuPartIndex, which is 0 for each holder here because EffectDone
            // resets it before the second holder, then advances the index.
            _currentPart.Ask(out string asked, bubuPartIndex);
            bubuPartIndex++;
            Debug.Log("Asking for " + asked);

            // Unlocks input that a correct pick locked through the holder change.
            _lockEvents = false;
        }

        private void HandleAskingClothe(string askedClotheName)
        {
            // Stores the voice clip name rather than the item name, so the replay button can play
            // it directly.
            _lastAskedSoundName = _stuffSoundsMap[askedClotheName];
            PlaySound(_lastAskedSoundName);
        }

        public void PlaySound(string soundName)
        {
            // Stops all sounds first so a replay does not overlap the voice already playing.
            _sManager.StopAll();
            _sManager.Play(_sManager.getLayerByName("VOICE").getSoundByName(soundName));
        }

        private void HandleClotheClick(GameObject clothe, bool isCorrect)
        {
            if (_lockEvents)
            {
                return;
            }

            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
            }

            if (isCorrect)
            {
                // The matching Bubu piece is found by equal GameObject name; without one, the
                // click is logged and ignored and input stays unlocked.
                GameObject bubuClothe = _bubuClothes.Where(c => c.name == clothe.name).FirstOrDefault();
                if(bubuClothe == null)
                {
                    Debug.LogError("Clothe with name " + clothe.name + " not found!");
                    return;
                }
                // Locks input for the whole fly-and-reward sequence; EffectDone unlocks it after
                // the next ask.
                _lockEvents = true;
                StopAllCoroutines();
                var r = clothe.GetComponent<SpriteRenderer>();
                r.enabled = true;
                // The item is drawn on the foreground5 layer with a full white tint so it stays
                // above the scene while it flies.
                r.sortingLayerName = "foreground5";
                r.color = Vector4.one;
                // Removing the mouse component stops further clicks and hover events from this
                // item, so its outline overlay is turned off explicitly.
                Destroy(clothe.GetComponent<MouseEventSystem>());
                // The fade and the move both last 0.5 s, so the item has faded out by the time it
                // reaches Bubu's piece.
                r.DOFade(0, 0.5f);
                _currentPart.HandleClotheExitEvent(clothe);
                // On arrival, the Bubu piece is shown and the moved item hidden, and the end of
                // the reward particles drives the next question.
                clothe.transform.DOLocalMove(bubuClothe.transform.localPosition, 0.5f).OnComplete(()=> 
                {
                    bubuClothe.SetActive(true);
                    clothe.SetActive(false);

                    _goodSound.Play();
                    Instantiate(_goodEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EffectDone;
                });
            }
            else
            {
                // A wrong pick only plays feedback and hides the item; input stays unlocked so the
                // child can try again.
                _badSound.Play();                
                Instantiate(_badEffect, clothe.transform.position, Quaternion.identity);

                badClothClicked.Add(clothe);
                clothe.SetActive(false);
            }
        }

        /// <summary>
        /// Runs after the reward particles finish and either asks the next selected item, or, once
        /// the holder's three items are done, moves to the next holder or ends the game.
        /// </summary>
        private void EffectDone(ParticleSystemEvent target)
        {
            // Ask a part from the current part
            bool canAsk = _currentPart.Ask(out string asked, bubuPartIndex);

            // When Ask succeeds, the wrong picks hidden during the last question return as choices
            // and input is unlocked.
            if (canAsk)
            {
                foreach (var c in badClothClicked)
                {
                    c.SetActive(true);
                }
                badClothClicked = new List<GameObject>();
                bubuPartIndex++;
                Debug.Log("Asking for " + asked);
                _lockEvents = false;
            }
            else
            {
                // Change to the next Part
                if (!changedToRoundTwo)
                {
                    // After the first holder's three items, the index restarts at 0 for holder
                    // index 1.
                    bubuPartIndex = 0;
                    changedToRoundTwo = true;
                }

                // A holder whose Part value is 1 is the last one, and finishing it ends the game
                // through Die.
                if (_currentPart.Part == 1)
                {
                    Debug.Log("END GAME GOOD!");
                    Die();
                }
                else
                {
                    // Otherwise the holder slides to x = 12 over 0.5 s, and then holder index 1
                    // replaces it, which also asks its first item and unlocks input.
                    _currentPart.transform.DOMoveX(12, 0.5f).SetEase(Ease.InOutExpo).OnComplete(() =>
                    {
                        ShowDressesForPart(1);
                    });
                }
            }
        }

        System.Collections.IEnumerator DoClotheBlink(GameObject clothe, int blinkCount)
        {
            _lockEvents = true;
            if (clothe.TryGetComponent(out Renderer renderer))
            {
                bool rendererEnabled = true;
                for (int i = 0; i < blinkCount; i++)
                {
                    renderer.enabled = rendererEnabled;
                    rendererEnabled = !rendererEnabled;
                    yield return new WaitForSeconds(0.15f);
                }
                renderer.enabled = true;
            }
            else
            {
                Debug.LogWarning("Renderer component not found on the clothe object!");
            }
            _lockEvents = false;
        }
    }
}
