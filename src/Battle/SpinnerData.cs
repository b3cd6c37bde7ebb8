/*
 * Holds the settings for one spin: hand mode, wedge mode, hand speed and the list of wedges. The
 * constructor drops wedges whose start and end angles are equal. The two Increase methods read the
 * ratios of the N, S and M wedges, normalise them to sum to 1, move probability toward one type,
 * and rebuild the whole wedge list through SpinnerMoveDefn.GetWedges.
 */
using System.Collections.Generic;

namespace Battle
{
    public class SpinnerData
    {
        public enum HandModeType
        {
            Normal,
            PingPong,
            Reverse,
        }

        public enum WedgeModeType
        {
            Normal,
            Hidden,
        }

        /// <summary>
        /// Both modes start as Normal. A null wedges list throws when the foreach enumerates it.
        /// </summary>
        public SpinnerData(float baseSpeed, List<SpinnerWedgeData> wedges)
        {
            this.HandMode = HandModeType.Normal;
            this.WedgeMode = WedgeModeType.Normal;
            this.Speed = baseSpeed;

            // Filter wedges with 0 size.
            var filteredWedgesList = new List<SpinnerWedgeData>();

            foreach (SpinnerWedgeData spinnerWedge in wedges)
            {
                // float.Epsilon is the smallest positive float, so in effect only exactly equal
                // angles are dropped.
                if (UnityEngine.Mathf.Abs(spinnerWedge.StartAngle - spinnerWedge.EndAngle) < float.Epsilon) continue;

                filteredWedgesList.Add(spinnerWedge);
            }

            this.wedges = filteredWedgesList;
        }

        public HandModeType HandMode 
        {
            get;
            set;
        }

        public WedgeModeType WedgeMode 
        {
            get;
            set;
        }

        public float Speed
        {
            get;
            set;
        }

        private List<SpinnerWedgeData> wedges;
        public IEnumerable<SpinnerWedgeData> Wedges
        {
            get { return this.wedges; }
        }

        /// <summary>
        /// An out-of-range index gives a default SpinnerWedgeData: null action type and name, with
        /// zero angles and ratio.
        /// </summary>
        public SpinnerWedgeData GetWedge(int index)
        {
            if (index < 0 || index >= wedges.Count)
            {
                return default(SpinnerWedgeData);
            }

            return wedges[index];
        }

        /// <summary>
        /// A multiplier within float.Epsilon of zero is ignored, so the speed can't be zeroed this
        /// way. Example: a speed of 0.5 times 1.2 gives 0.6.
        /// </summary>
        public void MultiplySpinnerSpeed(float multiplier)
        {
            if (UnityEngine.Mathf.Abs(multiplier) < float.Epsilon)
            {
                return;
            }

            this.Speed *= multiplier;
        }

        /// <summary>
        /// Increases miss change by increaseValue and reduces other spinner chances accordingly
        /// Miss, Normal, Special chance sum up to 1.0, so change in one spinner changes the others
        /// </summary>
        public void IncreaseMissChance(float increaseValue)
        {
            float special = 0.0f;
            float normal = 0.0f;
            float miss = 0.0f;

            // When several wedges share an action type, the last one's ratio is used. Other action
            // types are not counted.
            foreach (var wedge in wedges)
            {
                if (wedge.ActionType == "N")
                {
                    normal = wedge.Ratio;
                }
                else if (wedge.ActionType == "S")
                {
                    special = wedge.Ratio;
                }
                else if (wedge.ActionType == "M")
                {
                    miss = wedge.Ratio;
                }
            }

            // Normalising makes the three shares sum to 1 whatever scale the ratios use. If all
            // three are 0, the divisions give NaN.
            float totalProb = special + miss + normal;

            special /= totalProb;
            miss /= totalProb;
            normal /= totalProb;

            var remIncrease = increaseValue;

            // Normal gives up its share first, then special. Example: N 0.5, S 0.3, M 0.2 with an
            // increase of 0.6 leaves N 0 and S 0.2 and makes M 0.8. An increase larger than N+S is
            // capped, so miss reaches at most 1.
            var normalChange = System.Math.Min(remIncrease, normal);
            normal -= normalChange;
            remIncrease -= normalChange;

            var specialChange = System.Math.Min(remIncrease, special);
            special -= specialChange;
            remIncrease -= specialChange;
            miss += increaseValue - remIncrease;

            // Replaces the whole list. A SpinnerController already showing this data keeps its
            // wedge objects but redraws their angles by index from the new list each frame.
            this.wedges = SpinnerMoveDefn.GetWedges(special, miss, normal);
        }

        /// <summary>
        /// Increases special change by increaseValue and reduces other spinner chances accordingly
        /// Miss, Normal, Special chance sum up to 1.0, so change in one spinner changes the others
        /// </summary>
        public void IncreaseSpecialChance(float increaseValue)
        {
            float special = 0.0f;
            float normal = 0.0f;
            float miss = 0.0f;

            foreach (var wedge in wedges)
            {
                if (wedge.ActionType == "N")
                {
                    normal = wedge.Ratio;
                }
                else if (wedge.ActionType == "S")
                {
                    special = wedge.Ratio;
                }
                else if (wedge.ActionType == "M")
                {
                    miss = wedge.Ratio;
                }
            }

            float totalProb = special + miss + normal;

            special /= totalProb;
            miss /= totalProb;
            normal /= totalProb;

            var remIncrease = increaseValue;

            // Miss gives up its share first, then normal. Example: N 0.5, S 0.3, M 0.2 with an
            // increase of 0.3 takes all 0.2 from miss and 0.1 from normal, which gives N 0.4, S
            // 0.6, M 0.
            var missChange =  System.Math.Min(remIncrease, miss);
            miss -= missChange;
            remIncrease -= missChange;

            var normalChange = System.Math.Min(remIncrease, normal);
            normal -= normalChange;
            remIncrease -= normalChange;

            special += increaseValue - remIncrease;

            this.wedges = SpinnerMoveDefn.GetWedges(special, miss, normal);
        }
    }
}
