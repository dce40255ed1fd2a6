/*
 * EduUtils.Events: mouse events for 2D objects. MouseEventProccessor finds the collider under the
 * pointer each frame and raises CLICK, OVER and EXIT on that object's MouseEventSystem.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public enum MouseEventType { CLICK, OVER, EXIT }

    public class MouseEventSystem : MonoBehaviour
    {
        public delegate void MouseEventDelegate(GameObject target, MouseEventType type);
        public event MouseEventDelegate MouseEvent;

        internal static void Raise(GameObject target, MouseEventType type)
        {
            if (target != null && target.TryGetComponent(out MouseEventSystem system))
            {
                system.MouseEvent?.Invoke(target, type);
            }
        }
    }

    public class MouseEventProccessor : MonoBehaviour
    {
        private static MouseEventProccessor _instance;

        /// <summary>While set, OVER and EXIT are raised as the pointer comes onto and leaves objects.</summary>
        public bool captureMouseMouveEvents;

        private GameObject _over;

        public static MouseEventProccessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("MouseEventProccessor").AddComponent<MouseEventProccessor>();
                }
                return _instance;
            }
        }

        private void Update()
        {
            var hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            GameObject target = hit != null ? hit.gameObject : null;
            if (captureMouseMouveEvents && target != _over)
            {
                MouseEventSystem.Raise(_over, MouseEventType.EXIT);
                MouseEventSystem.Raise(target, MouseEventType.OVER);
                _over = target;
            }
            if (Input.GetMouseButtonDown(0))
            {
                MouseEventSystem.Raise(target, MouseEventType.CLICK);
            }
        }
    }
}
