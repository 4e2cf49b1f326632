using System;
using System.Collections.Generic;
using System.Linq;
using org.bson.types;
using Snowstorm.Serialization.Json;

namespace Example
{
    /// <summary>
    /// json NAME [KEY=VALUE ...]: builds a model with a new ObjectId from the command line, prints its
    /// JSON and the model read back from that JSON.
    /// </summary>
    public static class JsonCommand
    {
        public class Player
        {
            public ObjectId Id;
            public string Name;
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        }

        public static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: json NAME [KEY=VALUE ...]");
                return 1;
            }
            var player = new Player { Id = ObjectId.GenerateNewId(), Name = args[0] };
            foreach (var pair in args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)))
                player.Attributes[pair[0]] = pair.Length > 1 ? pair[1] : "";

            var json = Json.ToJson(player, prettyPrint: true);
            Console.WriteLine(json);

            var back = Json.FromJson<Player>(json);
            Console.WriteLine("read back: Name={0} Id={1} (equal: {2}) Attributes={{{3}}}", back.Name, back.Id,
                back.Id.Equals(player.Id), string.Join(", ", back.Attributes.Select(a => a.Key + "=" + a.Value)));
            return 0;
        }
    }
}
