/*
 * Describes one spinner wedge as a value: its action type, name, start and end angles, probability
 * ratio and color. Each construction writes the two angles to the Unity log.
 */
using UnityEngine;

namespace Battle
{
    public struct SpinnerWedgeData
    {
        public readonly string ActionType;
        public readonly string Name;
        public readonly float StartAngle;
        public readonly float EndAngle;
        public readonly float Ratio;
        public readonly Color32 Color;

        public SpinnerWedgeData(string actionType, string name, float startAngle, float endAngle, float ratio, Color32 color)
        {
            this.ActionType = actionType;
            this.Name = name;
            this.StartAngle = startAngle;
            this.EndAngle = endAngle;
            this.Ratio = ratio;
            this.Color = color;

            Debug.Log("Constructing wedge ; " + startAngle + " " + endAngle);
        }
    }
}
