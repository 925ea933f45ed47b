using System;
using System.Collections.Generic;
using System.Linq;
using SumoModelTranslator.Interfaces;
using Node = ModelCodeSorter.ModelCodeSorter;

namespace SumoModelTranslator.Utilities
{
    public static class ModelCodeSorting
    {
        /// <summary>
        /// Orders the code of one section so that each piece comes after the code that assigns
        /// what it reads, keeping the written order where nothing requires another. A dependency
        /// loop is broken at its first piece that can break loops, else at its first piece.
        /// resolve maps a name read to the name it stands for (an alias to its variable).
        /// </summary>
        public static List<ISortableModelCode> Sort(IList<ISortableModelCode> codes, Func<string, string> resolve)
        {
            var nodes = codes.Select((code, i) => new Node(code, code.GetLHSsymbol()) { Tag = i }).ToList();
            var assigners = new Dictionary<string, List<Node>>();
            foreach (var node in nodes)
            {
                foreach (var id in node.Code.GetLHSIdentifiers())
                {
                    if (!assigners.TryGetValue(id.Name, out var list))
                        assigners[id.Name] = list = new List<Node>();
                    list.Add(node);
                }
            }
            foreach (var node in nodes)
            {
                foreach (var id in node.Code.GetRHSIdentifiers())
                {
                    if (!assigners.TryGetValue(resolve(id.Name), out var list))
                        continue;
                    foreach (var assigner in list.Where(a => a != node && !a.Out.Contains(node)))
                    {
                        assigner.Out.Add(node);
                        node.Inp.Add(assigner);
                        node.IncIn();
                    }
                }
            }

            var ready = new SortedSet<int>(nodes.Where(n => n.Ready()).Select(n => n.Tag));
            var sorted = new List<ISortableModelCode>(nodes.Count);
            while (sorted.Count < nodes.Count)
            {
                Node next;
                if (ready.Count == 0)
                {
                    next = nodes.Where(n => !n.Finished).OrderBy(n => n.Code.CanBeLoopbreaker ? 0 : 1).ThenBy(n => n.Tag).First();
                    foreach (var assigner in next.Inp.Where(a => !a.Finished))
                        assigner.Out.Remove(next);
                }
                else
                {
                    next = nodes[ready.Min];
                    ready.Remove(next.Tag);
                }
                next.Finished = true;
                sorted.Add(next.Code);
                foreach (var reader in next.Out.Where(r => !r.Finished))
                {
                    reader.DecIn();
                    if (reader.Ready())
                        ready.Add(reader.Tag);
                }
            }
            return sorted;
        }
    }
}
