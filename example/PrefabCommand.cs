/*
 * Builds a tree of Entity objects from the arguments. The first argument is the root, and each
 * later one names an earlier entity as parent plus one child. Every entity gets a Health
 * component, and the root also gets a Look holding a Paint. Run prints the Prefab list made from
 * the root. It then registers the root with an EntityPrefabAdaptor on the PrefabManager singleton,
 * instantiates it by name, prints the clone's list and removes the adaptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using allalor.common.typeregistry;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.snowstorm.template;

namespace Example
{
    /// <summary>
    /// `prefab Root[=hp] Parent/Child[=hp] ...`: builds an entity tree (each entity has a Health
    /// data component, the root also a template component), prints its prefab descriptions, then
    /// registers the root with an EntityPrefabAdaptor and prints a clone made by it.
    /// </summary>
    public static class PrefabCommand
    {
        [RemoteClass(alias = "example.Health")]
        public class Health { public int points; }

        /// <summary>
        /// Paint subclasses Template, and the root's Look holds one.
        /// </summary>
        [RemoteClass(alias = "example.Paint")]
        public class Paint : Template { public string color; }

        [RemoteClass(alias = "example.Look")]
        public class Look { public Paint Paint { get; set; } }

        public static int Run(string[] args)
        {
            // Rejects a root containing '/' and any '=' value that is not an integer, so int.Parse
            // below cannot throw. For "a=1=2" only "1" is checked and used.
            if(args.Length == 0 || args[0].Contains("/") || args.Any(a => a.Contains("=") && !int.TryParse(a.Split('=')[1], out _)))
            {
                Console.WriteLine("usage: prefab Root[=hp] [Parent/Child[=hp] ...]");
                return 1;
            }

            var byName = new Dictionary<string, Entity>();
            Entity root = null;

            foreach(var arg in args)
            {
                var parts = arg.Split('=');
                var path = parts[0].Split('/');
                var name = path[path.Length - 1];
                // PrefabName is set to the short name, the part after the last '/'.
                var entity = new Entity { Id = EntityId.NewId("entities"), Name = name, PrefabName = name };
                // Without '=' the entity gets 1 health point.
                entity.Components.Add(new Health { points = parts.Length > 1 ? int.Parse(parts[1]) : 1 });

                if(root == null)
                {
                    root = entity;
                    entity.Components.Add(new Look { Paint = new Paint { color = "grey" } });
                }
                else if(path.Length != 2 || !byName.ContainsKey(path[0]))
                {
                    // A child must be exactly Parent/Child with the parent given in an earlier
                    // argument, so parents come first. "A/B/C" and forward references are
                    // rejected.
                    Console.WriteLine("unknown parent in '{0}'", arg);
                    return 1;
                }
                else
                {
                    entity.ParentId = byName[path[0]].Id;
                    byName[path[0]].Children.Add(entity);
                }

                // Keyed by short name, so a repeated name replaces the earlier entry and later
                // children attach to the newest one.
                byName[name] = entity;
            }

            Console.WriteLine("prefab descriptions (breadth first):");
            Print(Prefab.Instantiate(root, true));

            var adaptor = new EntityPrefabAdaptor();
            PrefabManager.Instance.AddAdaptor(adaptor);
            adaptor.AddPrefab(root);
            var clone = adaptor.Instantiate(root.Name);

            // ReferenceEquals shows whether the adaptor handed back the stored root object itself
            // rather than a new one.
            Console.WriteLine("clone of '{0}' made by the adaptor (stored prefab returned: {1}):", root.Name, ReferenceEquals(clone, root));
            Print(Prefab.Instantiate(clone, true));

            PrefabManager.Instance.RemoveAdaptor(adaptor);
            return 0;
        }

        private static void Print(List<Prefab> prefabs)
        {
            foreach(var p in prefabs)
            {
                // A null parentId or a missing template component name prints as "-".
                Console.WriteLine("  {0}: id={1} parent={2} template={3}", p.name, p.id, p.parentId == null ? "-" : p.parentId.ToString(), p.templateComponentCanonicalName ?? "-");
                Console.WriteLine("    components=[{0}] data=[{1}] templates={2}", string.Join(", ", p.componentCanonicalNames),
                    string.Join(", ", p.dataComponents.OfType<Health>().Select(h => "Health " + h.points)), p.templateComponents.Count);
            }
        }
    }
}
