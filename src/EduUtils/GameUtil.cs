/*
 * EduUtils.GameUtil: the games' base script, the no-repeat Randomizer with its RandomRule, and the
 * inspector's ReadOnly mark.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EduUtils.GameUtil
{
    public class CustomMainGameScript : MonoBehaviour
    {
        /// <summary>Ends the game: its GameObject is destroyed.</summary>
        public void Die()
        {
            Destroy(gameObject);
        }
    }

    /// <summary>Shows a serialized field read-only in the inspector; it changes nothing at run time.</summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class ReadOnlyAttribute : System.Attribute { }

    /// <summary>Numbers drawn or blocked so far, out of a Randomizer's numbers.</summary>
    public class RandomRule
    {
        private readonly int[] _numbers;
        private readonly List<int> _blocks = new List<int>();

        public RandomRule(int[] numbers)
        {
            _numbers = numbers;
        }

        public void addBlock(int number) => _blocks.Add(number);
        public int getLastBlock() => _blocks[_blocks.Count - 1];
        public bool hasNumbersLeft() => Left().Length > 0;
        public void Reset() => _blocks.Clear();
        internal int[] Left() => _numbers.Where(n => !_blocks.Contains(n)).ToArray();
    }

    public class Randomizer
    {
        public readonly RandomRule randomRule;

        public Randomizer(int[] numbers)
        {
            randomRule = new RandomRule(numbers);
        }

        /// <summary>Draws the indexes 0..n-1 of the items.</summary>
        public Randomizer(GameObject[] items) : this(Enumerable.Range(0, items.Length).ToArray()) { }

        /// <summary>A number not drawn or blocked yet, at random; it becomes the rule's last block.</summary>
        public int getRandom()
        {
            var left = randomRule.Left();
            int number = left[Random.Range(0, left.Length)];
            randomRule.addBlock(number);
            return number;
        }
    }
}
