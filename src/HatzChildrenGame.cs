/*
 * Runs rounds of a hat-matching game: in each round every kid wears the same hat variant, one
 * kid's hat is hidden, and the child must click that variant among a row of hats. PutQ builds a
 * round and HandleHatMouseEvents judges the clicks. A right pick flies the hat onto the kid, then
 * chains the good effect, the full effect, and either a new PutQ or the end of the game.
 * _hatRandom spans the whole game, so each round's target variant comes from its remaining
 * numbers, and the game ends when none are left.
 */
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Common;
using EduUtils.Visual;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games
{
    public class HatzChildrenGame : CustomMainGameScript
    {
        [SerializeField] private AudioClip _goodFXClip;
        [SerializeField] private AudioClip _badFXClip;

        [SerializeField] private ParticleSystemCleaner _goodEffect;
        [SerializeField] private ParticleSystemCleaner _fullEffect;
        [SerializeField] private ParticleSystemCleaner _badEffect;

        /// <summary>
        /// Prefabs holding one child per variant; the randomizers are sized by their children, and
        /// a variant is chosen with setCurrentChildIndex.
        /// </summary>
        [SerializeField] private ObjectSequence _hatPrefab;
        [SerializeField] private ObjectSequence _kidPrefab;

        /// <summary>
        /// Spawn points are shuffled each round, and hat i is placed at hat point i for kid i, so
        /// there must be at least as many hat points as kid points and at least three kid points.
        /// </summary>
        [SerializeField] private Transform[] _hatSpawnTransformPositions;
        [SerializeField] private Transform[] _kidsSpawnTransformPositions;

        // Randomizers
        private Randomizer _hatRandom;
        /// <summary>
        /// _kidRandom picks kid looks and is reset when empty; _hatRandom picks each round's target
        /// hat and is never reset, so it bounds the number of rounds.
        /// </summary>
        private Randomizer _kidRandom;

        /// <summary>
        /// Each clickable hat mapped to its outline overlay; Clear rebuilds the map every round.
        /// </summary>
        private Dictionary<GameObject, GameObject> _hatMap = new Dictionary<GameObject, GameObject>();

        private readonly List<GameObject> _spawnedHat = new List<GameObject>();
        private readonly List<GameObject> _spawnedKids = new List<GameObject>();

        /// <summary>
        /// Set when a round is fully built and cleared on a right pick; while it is false, clicks
        /// and hover are ignored.
        /// </summary>
        private bool _canClick;

        /// <summary>
        /// The hidden hat on the third kid; the right hat flies here, and this hat is shown again
        /// on arrival.
        /// </summary>
        private Transform _missingHatTransform;

        private SoundManager _soundManager;
        private SoundClip _goodSound;
        private SoundClip _badSound;

        private void Start()
        {            
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();

            _goodSound = _soundManager.addSound(_goodFXClip, "SFX");
            _badSound = _soundManager.addSound(_badFXClip, "SFX");

            _kidRandom = new Randomizer(_kidPrefab.children);
            _hatRandom = new Randomizer(_hatPrefab.children);

            StartCoroutine(PutQ());

            // Enables the processor's mouse-move capture flag that the hover outline uses.
            MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        }

        private void Clear()
        {
            // Destroys the previous round's hats and kids; overlays are children of their hats and
            // are destroyed with them.
            if (_spawnedHat != null)
            {
                foreach (var go in _spawnedHat)
                {
                    Destroy(go);
                }
            }

            if (_spawnedKids != null)
            {
                foreach (var go in _spawnedKids)
                {
                    Destroy(go);
                }
            }

            _spawnedHat.Clear();
            _spawnedKids.Clear();

            // A new map drops the keys of the destroyed hats.
            _hatMap = new Dictionary<GameObject, GameObject>();
        }

        IEnumerator PutQ()
        {
            Clear();

            // Waits a frame so the destroyed objects are gone before the new round spawns.
            yield return null;

            // Shuffling the hat points places the target hat, which is always made by hat 0, at a
            // random spot.
            ArrayUtils.randomize(ref _kidsSpawnTransformPositions);
            ArrayUtils.randomize(ref _hatSpawnTransformPositions);

            // The round's target variant comes from the game-wide _hatRandom, and a fresh
            // Randomizer blocks it so the other hats draw only different variants.
            int hatIndex = _hatRandom.getRandom();
            var randomizerHat = new Randomizer(_hatPrefab.children);
            randomizerHat.randomRule.addBlock(hatIndex);

            for (int i = 0; i < _kidsSpawnTransformPositions.Length; i++)
            {
                var newKid = Instantiate(_kidPrefab, _kidsSpawnTransformPositions[i].position, Quaternion.identity);

                // Kid looks repeat only after every look has been used.
                if(!_kidRandom.randomRule.hasNumbersLeft())
                {
                    _kidRandom.randomRule.Reset();
                }

                newKid.setCurrentChildIndex(_kidRandom.getRandom());
                var newChild = newKid.CurrentChild.GetComponent<ObjectSequence>();                

                // Every kid wears the target hat variant.
                newChild.setCurrentChildIndex(hatIndex);

                var newHat = Instantiate(_hatPrefab, _hatSpawnTransformPositions[i].position, Quaternion.identity);

                // Hats pop in from scale 0, each 0.1 s after the previous one.
                newHat.transform.DOScale(1, 0.5f).From(0).SetEase(Ease.OutBack).SetDelay(i*0.1f);

                if (i == 0)
                {
                    newHat.setCurrentChildIndex(hatIndex);
                }
                else
                {
                    newHat.setCurrentChildIndex(randomizerHat.getRandom());
                }

                // The mouse component and overlay go on the chosen variant child, which is the
                // object HandleHatMouseEvents and _hatMap receive.
                newHat.CurrentChild.AddComponent<MouseEventSystem>().MouseEvent += HandleHatMouseEvents;

                _hatMap.Add(newHat.CurrentChild, CreateOverlay(newHat.CurrentChild.transform));

                _spawnedHat.Add(newHat.gameObject);
                _spawnedKids.Add(newKid.gameObject);

                 float y = newKid.transform.position.y;
                 // Kids rise from y = -9.5 to their spawn height with the same 0.1 s stagger, and
                 // one frame passes between kids.
                 newKid.transform.DOMoveY(y, 0.5f).SetDelay(i*0.1f).From(-9.5f).SetEase(Ease.OutExpo);
                 yield return null;

                // The third kid built loses its hat and becomes the spot the right hat flies to.
                if (i == 2)
                {
                    newChild.CurrentChild.SetActive(false);
                    _missingHatTransform = newChild.CurrentChild.transform;
                }

            }
            // Clicks open only after all kids exist, so _missingHatTransform is set by then.
            _canClick = true;
        }

        void HandleHatMouseEvents(GameObject target,  MouseEventType type)
        {
            if (!_canClick)
            {
                return;
            }

            if (type == MouseEventType.CLICK)
            {
                // Each hat reacts to one click only: a right one is taken out of play, and a wrong
                // one stays grayed and unclickable.
                target.GetComponent<MouseEventSystem>().MouseEvent -= HandleHatMouseEvents;
                // No exit event reaches the hat from now on, so its hover outline goes here.
                HandleClotheExitEvent(target);

                // The hat's sibling index is its variant number, and it counts as right when it
                // equals the last block in _hatRandom's rule.
                if (target.transform.GetSiblingIndex() == _hatRandom.randomRule.getLastBlock())
                {
                    // Raises its sorting order so it draws above the other hats while flying.
                    target.GetComponent<SpriteRenderer>().sortingOrder++;
                    // Input stays closed until the next round finishes building.
                    _canClick = false;
                    Debug.Log("GOOD!");
                    _goodSound.Play();
                    target.transform.DOMove(_missingHatTransform.position, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // The moved hat is hidden and the kid's own hat is shown, so the kid ends
                        // up wearing it.
                        target.SetActive(false);
                        _missingHatTransform.gameObject.SetActive(true);
                        Instantiate(_goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += EffectDone;
                    });
                }
                else
                {
                    // A wrong pick gets sound, particles and a grayscale look, and the round goes
                    // on.
                    _badSound.Play();
                    Instantiate(_badEffect, target.transform.position, Quaternion.identity);
                    target.AddComponent<EDUGrayscale>();
                    Debug.Log("BAD!");
                }
            }
            else if (type == MouseEventType.OVER)
            {
                HandleClotheOverEvent(target);
            }
            else if (type == MouseEventType.EXIT)
            {
                HandleClotheExitEvent(target);
            }
        }

        private void EffectDone(ParticleSystemEvent target)
        {
            // The end of the good effect starts the full effect, whose end decides the next step.
            Instantiate(_fullEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += FullEffectDone;
        }

        private void FullEffectDone(ParticleSystemEvent target)
        {
            // With no target variants left in _hatRandom the game ends; otherwise a new round is
            // built.
            if(!_hatRandom.randomRule.hasNumbersLeft())
            {
                Debug.Log("END GAME !");
                Die();
                return;
            }

            StartCoroutine(PutQ());
        }

        private void HandleClotheOverEvent(GameObject target)
        {
            if (!_hatMap[target].activeSelf)
            {
                _hatMap[target].SetActive(true);
            }
        }

        private void HandleClotheExitEvent(GameObject target)
        {
            _hatMap[target].SetActive(false);
        }

        /// <summary>
        /// Builds the same outline as in DressPart: a black clone without a collider, 3% larger and
        /// behind the hat, hidden until hover.
        /// </summary>
        private GameObject CreateOverlay(Transform target)
        {
            var overlay = Instantiate(target, target);
            overlay.transform.localPosition = Vector3.zero;
            var r = overlay.GetComponent<SpriteRenderer>();
            r.sortingOrder = -1;
            r.color = Color.black;
            Destroy(overlay.GetComponent<Collider2D>());
            overlay.localScale = new Vector3(1.03f, 1.03f, 0);
            overlay.gameObject.SetActive(false);
            return overlay.gameObject;
        }
    }
}
