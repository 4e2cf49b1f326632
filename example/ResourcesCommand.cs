/*
 * Stores a GameObject in engine resources at the asset path. An RDataConfig maps "guid-1" to that
 * path's folder and name, and then the type registry and IglooUtils are initialized. It resolves
 * the load path with RData.FromPath and loads it in a coroutine while stepping the engine. If that
 * worked, it loads a second RData for the same path and prints the dictionary's instance count
 * around each Dispose. It also prints results for an empty RData and for
 * IglooResourceLoadingWrapper with and without the bypass flag and with an empty path. With a
 * third argument it loads that scene. Exit is 0 when the coroutine produced a target.
 */
using System;
using System.Collections;
using allalor.common.typeregistry;
using BelmeZa;
using BelmeZa.Core;
using Snowstorm.IglooUtils;
using Snowstorm.IglooUtils.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable CS0618 // RData.FromPath and ForceBypassIgloo are marked obsolete

namespace Example
{
    /// <summary>
    /// `resources <asset path> [<path to load>] [<scene>]`: plays the engine and the game's build
    /// (a GameObject at the asset path, folders/name, and an RDataConfig giving it a GUID), then
    /// loads the path to load (by default the asset path) as the README describes.
    /// </summary>
    public static class ResourcesCommand
    {
        /// <summary>
        /// Empty component used only to run the loading coroutine.
        /// </summary>
        class Game : MonoBehaviour
        {
        }

        public static int Run(string[] args)
        {
            if (args.Length == 0 || args.Length > 3)
            {
                Console.WriteLine("usage: resources <asset path> [<path to load>] [<scene>]");
                return 1;
            }
            string assetPath = args[0], loadPath = args.Length > 1 ? args[1] : args[0];

            // The game's build: the asset, and the RData config the dictionary reads at start (so
            // before any RData is made).
            int slash = assetPath.LastIndexOf('/');
            // Without a slash LastIndexOf gives -1, so folder is empty and name is the whole path;
            // "Props/Box" gives folder "Props" and name "Box".
            string folder = slash < 0 ? "" : assetPath.Substring(0, slash), name = assetPath.Substring(slash + 1);
            Resources.Add(assetPath, new GameObject(name));
            var config = ScriptableObject.CreateInstance<RDataConfig>();
            config.m_RDataConfig.Add(new RDataConfig.RDataInfos
            {
                m_RDataGUID = "guid-1",
                m_Value = new RDataValue(folder, name, typeof(GameObject).AssemblyQualifiedName, default(RDataValueType)),
            });
            Resources.Add(IglooPath.RDATA_CONFIG, config);
            TypeRegistry.RegisterAssembly(typeof(Resources).Assembly);
            IglooUtilsAssembly.Initialize();
            Console.WriteLine("engine resources: '{0}'; RData config at '{1}': guid-1 -> path '{2}', name '{3}'",
                assetPath, IglooPath.RDATA_CONFIG, folder, name);

            // The load path may differ from the asset path; the print shows how it resolved and
            // whether it is available.
            var data = RData.FromPath(loadPath, typeof(GameObject));
            Console.WriteLine("RData.FromPath(\"{0}\"): path '{1}', name '{2}', GUID '{3}', available {4}",
                loadPath, data.path, data.name, data.GUID, data.IsAvailable);

            var game = new GameObject("game").AddComponent<Game>();
            UnityEngine.Object target = null;
            bool done = false;
            game.StartCoroutine(LoadThenTarget(data, o => { target = o; done = true; }));
            // Capped at 100 frames; if loading never finishes, target stays null and the exit code
            // is 2.
            while (!done && Time.frameCount < 100)
                Engine.Step(1f / 60f);
            Console.WriteLine("frame {0}: Load() done in a coroutine, target = {1}", Time.frameCount, Show(target));

            // Only after a successful load. A second RData for the same path is loaded, then the
            // two are disposed in turn, printing the instance count and again.IsLoaded after each.
            if (data.IsLoaded)
            {
                var again = RData.FromPath(loadPath, typeof(GameObject));
                again.Load();
                Console.WriteLine("second Load(): cache count {0}, same target {1}",
                    RDataDictionary.GetRDataInstanceCount(data), ReferenceEquals(again.target, target));
                data.Dispose();
                Console.WriteLine("Dispose(): cache count {0}, loaded {1}", RDataDictionary.GetRDataInstanceCount(data), again.IsLoaded);
                again.Dispose();
                Console.WriteLine("Dispose(): cache count {0}, loaded {1}", RDataDictionary.GetRDataInstanceCount(data), again.IsLoaded);
            }

            string message;
            Console.WriteLine("empty RData: available {0}, \"{1}\"", Data.IsAvailable(new RData(), out message), message);

            Console.WriteLine("IglooResourceLoadingWrapper.Load<GameObject>(\"{0}\") = {1}", loadPath, Show(IglooResourceLoadingWrapper.Load<GameObject>(loadPath)));
            // The flag is static, so it is set back to false right after the call so later loads
            // are unaffected.
            IglooResourceLoadingWrapper.ForceBypassIgloo = true;
            Console.WriteLine("  with ForceBypassIgloo = {0}", Show(IglooResourceLoadingWrapper.Load<GameObject>(loadPath)));
            IglooResourceLoadingWrapper.ForceBypassIgloo = false;
            try
            {
                // Only ArgumentNullException is caught; any other exception ends the command.
                IglooResourceLoadingWrapper.Load<GameObject>("");
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine("IglooResourceLoadingWrapper.Load<GameObject>(\"\") threw {0}", e.GetType().Name);
            }

            if (args.Length > 2)
            {
                // A scene RData with an empty path and the scene name; the loop then steps up to
                // 100 frames until that scene is active.
                Data.LoadLevel(new RData("", args[2], typeof(UnityEngine.Object)));
                int start = Time.frameCount;
                while (SceneManager.GetActiveScene().name != args[2] && Time.frameCount < start + 100)
                    Engine.Step(1f / 60f);
                Console.WriteLine("frame {0}: Data.LoadLevel(\"{1}\"): active scene '{2}'", Time.frameCount, args[2], SceneManager.GetActiveScene().name);
            }
            return target != null ? 0 : 2;
        }

        static IEnumerator LoadThenTarget(RData aData, Action<UnityEngine.Object> aDone)
        {
            // Waits on whatever Load returns before reading target, then hands it to the callback,
            // which also sets done for Run's loop.
            yield return aData.Load();
            aDone(aData.target);
        }

        static string Show(UnityEngine.Object aObject)
        {
            // Uses Unity's overloaded ==, so destroyed objects also print as "null".
            return aObject == null ? "null" : aObject.ToString();
        }
    }
}
