// Part of the stand-in of the Unity engine (stubs/Unity): UI Toolkit's queries. A query walks the tree depth
// first (the element itself included) and returns only the elements the tree holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each step maps the current set of elements to the matches beneath them, or among their
    /// direct children only, and drops repeats. The whole walk runs again on every First, AtIndex,
    /// ForEach or ToList call.
    /// </summary>
    internal struct QueryStep
    {
        public Type type;
        public string name;
        public string className;
        public bool childrenOnly;
        public bool includeSelf;

        public bool Matches(VisualElement e)
        {
            return type.IsInstanceOfType(e) && (string.IsNullOrEmpty(name) || e.name == name)
                && (string.IsNullOrEmpty(className) || e.ClassListContains(className));
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly QueryStep[] steps;

        internal UQueryBuilder(VisualElement root, QueryStep[] steps)
        {
            this.root = root;
            this.steps = steps;
        }

        public T First()
        {
            List<T> found = ToList();
            return found.Count > 0 ? found[0] : null;
        }

        public T AtIndex(int index)
        {
            List<T> found = ToList();
            return index >= 0 && index < found.Count ? found[index] : null;
        }

        public void ForEach(Action<T> funcCall)
        {
            foreach (T e in ToList()) funcCall(e);
        }

        public UQueryBuilder<T2> Children<T2>(string name = null, string className = null) where T2 : VisualElement
        {
            return Then<T2>(new QueryStep { type = typeof(T2), name = name, className = className, childrenOnly = true });
        }

        UQueryBuilder<T2> Then<T2>(QueryStep step) where T2 : VisualElement
        {
            QueryStep[] next = new QueryStep[steps.Length + 1];
            steps.CopyTo(next, 0);
            next[steps.Length] = step;
            return new UQueryBuilder<T2>(root, next);
        }

        public List<T> ToList()
        {
            List<VisualElement> current = new List<VisualElement>();
            if (root == null) return new List<T>();
            current.Add(root);
            foreach (QueryStep step in steps)
            {
                List<VisualElement> next = new List<VisualElement>();
                HashSet<VisualElement> seen = new HashSet<VisualElement>();
                foreach (VisualElement e in current)
                {
                    if (step.childrenOnly)
                    {
                        foreach (VisualElement child in e.hierarchyChildren)
                            if (step.Matches(child) && seen.Add(child)) next.Add(child);
                    }
                    else Walk(e, step, step.includeSelf, next, seen);
                }
                current = next;
            }
            return current.ConvertAll(e => (T)e);
        }

        static void Walk(VisualElement e, QueryStep step, bool self, List<VisualElement> found, HashSet<VisualElement> seen)
        {
            if (self && step.Matches(e) && seen.Add(e)) found.Add(e);
            foreach (VisualElement child in e.hierarchyChildren) Walk(child, step, true, found, seen);
        }
    }

    public static class UQueryExtensions
    {
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, new[] { new QueryStep { type = typeof(T), name = name, className = className, includeSelf = true } });
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null)
        {
            return e.Query<VisualElement>(name, className);
        }

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return e.Query<T>(name, className).First();
        }
    }
}
