/*
 * Turns each argument into one queued command on a CommandQueue. The command's condition lambda
 * decides whether it runs. Its action starts a coroutine on a throwaway MonoBehaviour, and that
 * coroutine reports completion one frame later. After Start, the engine is stepped at 1/60 s until
 * OnCommandQueueCompleted sets the result or 1000 frames pass. CommandCompleted is then called
 * once more with nothing running, and an InvalidOperationException is printed if one is thrown.
 * The exit code is 0 only when the queue reported success.
 */
using System;
using System.Collections;
using BelmeZa;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// `commands name[=skip|=fail] ...`: queues one command per argument; each command that runs
    /// completes one frame later (failing for =fail); =skip gives a false condition.
    /// </summary>
    public static class CommandsCommand
    {
        /// <summary>
        /// Empty component that exists only to host StartCoroutine, because coroutines need a
        /// MonoBehaviour instance.
        /// </summary>
        class Game : MonoBehaviour
        {
        }

        public static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: commands name[=skip|=fail] [name[=skip|=fail] ...]");
                return 1;
            }

            var game = new GameObject("game").AddComponent<Game>();
            var queue = new CommandQueue();
            // Stays null until the completion event fires; the frame loop below waits on that.
            bool? result = null;
            queue.OnCommandQueueCompleted += success => result = success;

            foreach (var arg in args)
            {
                var parts = arg.Split('=');
                // An argument without '=' gets outcome "ok". For "load=fail" the name is "load"
                // and the outcome is "fail". Any suffix other than skip or fail behaves like ok.
                string name = parts[0], outcome = parts.Length > 1 ? parts[1] : "ok";
                queue.AddCommand(() =>
                {
                    if (outcome == "skip")
                        Console.WriteLine("frame {0}: {1} dropped (condition false)", Time.frameCount, name);
                    return outcome != "skip";
                }, command =>
                {
                    Console.WriteLine("frame {0}: {1} runs", Time.frameCount, name);
                    // The action returns at once; the result reaches the queue later, when
                    // CompleteNextFrame calls back through the passed command.
                    game.StartCoroutine(CompleteNextFrame(command, name, outcome != "fail"));
                });
            }

            queue.Start();
            // The 1000-frame cap ends the loop if completion never arrives; result then stays null
            // and the exit code is 2.
            while (result == null && Time.frameCount < 1000)
                Engine.Step(1f / 60f);

            Console.WriteLine("frame {0}: queue completed: {1}, queue empty: {2}", Time.frameCount, result, queue.IsEmpty);
            try
            {
                queue.CommandCompleted(true);
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("CommandCompleted with nothing running: {0}: {1}", e.GetType().Name, e.Message);
            }
            return result == true ? 0 : 2;
        }

        /// <summary>
        /// Yielding null waits one frame, so each command that runs completes on the frame after it
        /// started.
        /// </summary>
        static IEnumerator CompleteNextFrame(Command aCommand, string aName, bool aSuccess)
        {
            yield return null;
            Console.WriteLine("frame {0}: {1} completes ({2})", Time.frameCount, aName, aSuccess ? "success" : "failure");
            aCommand.CommandCompleted(aSuccess);
        }
    }
}
