// Stands in for Cinema Director's cutscene item attribute and genres.
using System;

namespace CinemaDirector
{
    public enum CutsceneItemGenre
    {
        ActorItem,
        GlobalGenericAction,
        AnyItem,
        UIItem,
        SpecialisedItem
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CutsceneItemAttribute : Attribute
    {
        public string Category { get; }
        public string Label { get; }
        public CutsceneItemGenre[] Genres { get; }

        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
            Category = category;
            Label = label;
            Genres = genres;
        }
    }
}
