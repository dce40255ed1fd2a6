/*
 * EduUtils.Common: ObjectSequence shows one of its variant children at a time; ArrayUtils shuffles.
 */
using UnityEngine;

namespace EduUtils.Common
{
    public class ObjectSequence : MonoBehaviour
    {
        /// <summary>The variant children, in sibling order.</summary>
        public GameObject[] children;

        private int _currentIndex;

        public GameObject CurrentChild => children[_currentIndex];

        /// <summary>Shows that child alone.</summary>
        public void setCurrentChildIndex(int index)
        {
            _currentIndex = index;
            for (int i = 0; i < children.Length; i++)
            {
                children[i].SetActive(i == index);
            }
        }
    }

    public static class ArrayUtils
    {
        public static void randomize<T>(ref T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
