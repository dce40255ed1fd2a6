/*
 * Holds one round's clothing items, picks three to ask about, and reports clicks back to the game.
 * Awake gives every item a dark outline overlay and a mouse event component, then selects one item
 * from each index pair (0/1, 2/3, 4/5). Each Ask call takes the selected item at the caller's
 * index, enables clicks and raises OnAskDelegate with that item's GameObject name. Clicks raise
 * OnClotheClick with whether the clicked item is the asked one, and hover toggles the item's
 * overlay.
 */
using EduUtils.Events;
using EduUtils.GameUtil;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Games
{
    public class DressPart : MonoBehaviour
    {
        [SerializeField] private GameObject[] _clothes;

        /// <summary>
        /// Indexes into _clothes of the three items this holder asks about, in asking order; they
        /// are shown read-only in the inspector.
        /// </summary>
        [SerializeField, ReadOnly] private int[] _selectedClothesIndexes;

        /// <summary>
        /// Round number the game reads through Part; the game ends after the holder whose value is
        /// 1.
        /// </summary>
        [SerializeField] private int _part;

        public int Part { get { return _part; } }

        /// <summary>
        /// Each item mapped to its outline overlay for hover highlighting.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> _clothesMap = new Dictionary<GameObject, GameObject>();

        public delegate void DressPartDelegate(GameObject clothe, bool isCorrect);
        public delegate void OnAsk(string askedClotheName);
        public DressPartDelegate OnClotheClick;
        public OnAsk OnAskDelegate;

        private Randomizer _clotheRandomizer;
        private int _askedIndex;
        /// <summary>
        /// Enabled by a successful Ask and disabled once Ask runs past the third item; before the
        /// first Ask, all mouse events are ignored.
        /// </summary>
        private bool _canClick;

        private void Awake()
        {
            InitializeClothes();
            // Enables the processor's mouse-move capture flag that the OVER and EXIT handling
            // below uses.
            MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        }

        private void InitializeClothes()
        {            
            foreach (var clothe in _clothes)
            {
                // Initialize the clicker overlay
                _clothesMap.Add(clothe, CreateOverlay(clothe.transform));

                clothe.AddComponent<MouseEventSystem>().MouseEvent += HandleClotheClick;
            }

            _selectedClothesIndexes = SelectRandomClothes();
            _clotheRandomizer = new Randomizer(_selectedClothesIndexes);
        }

        private int[] SelectRandomClothes()
        {
            // Items are treated as pairs (0,1), (2,3), (4,5), with one per pair picked at even
            // odds; random values 0.3, 0.8 and 0.1 give {0, 3, 4}.
            int[] _setIndexes = new int[] { 0, 1, 2, 3, 4, 5 };

            int[] _selectedSetIndexes = new int[3];

            for(int i = 0;i < 3;i++)
            {
                int setIndex = i * 2;
                int partAIndex = _setIndexes[setIndex];
                int partBIndex = _setIndexes[setIndex + 1];
                _selectedSetIndexes[i] = UnityEngine.Random.value < 0.5f ? partAIndex : partBIndex;
            }

            return _selectedSetIndexes;
        }

        public bool Ask(out string asked, int bubuPartIndex)
        {
            // Only three items are selected, so an index of 3 or more ends the holder: clicks stop
            // and false is returned.
            if(bubuPartIndex >= 3)
            {
                _canClick = false;
                asked = null;
                return false;
            }
            _askedIndex = _selectedClothesIndexes[bubuPartIndex];
            _canClick = true;
            asked = _clothes[_askedIndex].name;
            // The event is raised before returning, so the game's voice plays during this call.
            OnAskDelegate?.Invoke(asked);
            return true;
        }

        private void HandleClotheClick(GameObject target, MouseEventType type)
        {
            if(!_canClick)
            {
                return;
            }

            if (type == MouseEventType.CLICK)
            {
                // Items are identified by their position in _clothes; a target not in the array
                // gives -1 and counts as wrong.
                int clickedIndex = Array.IndexOf(_clothes, target);
                
                OnClotheClick?.Invoke(target, clickedIndex == _askedIndex);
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

        public void HandleClotheOverEvent(GameObject target)
        {
            if (!_clothesMap[target].activeSelf)
            {
                _clothesMap[target].SetActive(true);
            }
        }

        /// <summary>
        /// Public so the game can clear the outline of an item it takes out of play.
        /// </summary>
        public void HandleClotheExitEvent(GameObject target)
        {
            _clothesMap[target].SetActive(false);
        }      

        private GameObject CreateOverlay(Transform target)
        {
            // The overlay is a clone of the item parented to it and centred on it, drawn behind it
            // in black at 3% larger scale, so only a dark border shows.
            var overlay = Instantiate(target, target);
            overlay.transform.localPosition = Vector3.zero;
            var r = overlay.GetComponent<SpriteRenderer>();
            r.sortingOrder = -1;
            r.color = Color.black;
            // The clone's collider is removed so it cannot take clicks meant for the item.
            Destroy(overlay.GetComponent<Collider2D>());
            overlay.localScale = new Vector3(1.03f, 1.03f, 0);
            overlay.gameObject.SetActive(false);
            return overlay.gameObject;
        }
    }
}
