/*
 * Chooses a quality level for the device by measuring frame rate, and separately counts how much
 * generated load the device carries above a target frame rate; both results are kept in a profile
 * through ProfileManager. StartQualityCalibration runs QualityCalibration_Main, which instantiates
 * a tester and calls its GenerateObjects, then steps through m_QualitySettings with
 * ForceQuality_Internal while FpsCalulator samples frame rate between the tester's StartTest and
 * StopTest calls. SaturateFPS runs FpsSaturator, which calls a saturator's GenerateObjects until
 * frame rate no longer exceeds the target. Dispose destroys what either test instantiated, and
 * static events announce progress and level changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelmeZa.Logging;
using OptimizedSerialization;
using UnityEngine;

namespace BelmeZa
{
    public class QualityManager : MonoSingleton<QualityManager>
    {
        #region Serialization & ProfileManager
        /// <summary>
        /// Passed to ProfileManager at registration; LoadQuality receives the version the saved
        /// data was written with and reads only the fields that version contains.
        /// </summary>
        const int SERIALIZATION_VERSION = 2;
        const string SAVE_FILE_NAME = "QualityManager";

        #endregion

        #region Enum

        #endregion

        #region Fields & Properties

        static TaggedLogger m_Logger = TaggedLogger.Get(typeof(QualityManager).ToString());

        [Tooltip("Should the manager automatically setup the unity quality settings after the test")]
        public bool m_ManagerSetUnityQualitySettings = true;

        [Tooltip("Default quality use by the manager when first testing for it")]
        public int m_BaseQuality = 0;

        /// <summary>
        /// Indexed by quality level: m_CurrentQuality, m_BaseQuality and the saved level are all
        /// indexes into this list, and calibration treats higher indexes as higher quality.
        /// </summary>
        public List<QualitySettings> m_QualitySettings = new List<QualitySettings>();

        [Tooltip("Object to instantiate during the quality settings test")]
        public RData m_QualityTestItem;

        [Tooltip("Fps threshold to be met during the tests")]
        public float m_TargetFPS = 60.0f;

        [Tooltip("Duration of each fps calculation test")]
        public float m_TimeForFpsCalculator = 2.0f;

        [Tooltip("Time after each quality changes during the tests")]
        [Header("Quality settings tests")]
        public float m_TimeAfterQualityChange = 0.5f;

        [Tooltip("Object which will instantiate multiple test object during the fps saturation test")]
        [Header("Fps Saturator tests")]
        public RData m_FPSSaturatorItem;

        [Tooltip("Object to instantiate ONE time during the fps saturation test")]
        public RData m_FPSSaturatorContext;

        public int CurrentQuality { get { return m_CurrentQuality; } }
        public int FpsSaturationResult { get { return m_FpsSaturationResult; } }

        float m_CurrentFps = 0.0f;
        /// <summary>
        /// -1 means no saturation result; SaturateFPS reports any other value instead of testing
        /// unless calibration is forced.
        /// </summary>
        int m_FpsSaturationResult = -1;

        /// <summary>
        /// m_CurrentTester is set only by QualityCalibration_Instantiate, while m_CurrentSaturator
        /// may also come from the caller of SaturateFPS.
        /// </summary>
        IQualityTester m_CurrentTester = null;
        IQualityTester m_CurrentSaturator = null;

        // At runtime
        int m_CurrentQuality = 0;
        /// <summary>
        /// Persisted; once true, a non-forced StartQualityCalibration reapplies m_CurrentQuality
        /// instead of measuring again.
        /// </summary>
        bool m_QualityTested = false;
        /// <summary>
        /// Every object the tests instantiate is added here so Dispose can destroy them together.
        /// </summary>
        readonly List<GameObject> m_InstantiatedObjects = new List<GameObject>();

        /// <summary>
        /// The public events only forward subscriptions to these static fields, which the manager
        /// invokes directly, so listeners subscribe without a manager instance.
        /// </summary>
        public static event Action OnQualityTestBegin
        {
            add
            {
                s_OnQualityTestBegin += value;
            }
            remove
            {
                s_OnQualityTestBegin -= value;
            }
        }
        static AllalorEvent s_OnQualityTestBegin;

        public static event Action<int, QualitySettings> OnQualityTestEnd
        {
            add
            {
                s_OnQualityTestEnd += value;
            }
            remove
            {
                s_OnQualityTestEnd -= value;
            }
        }
        static AllalorEvent<int, QualitySettings> s_OnQualityTestEnd;

        public static event Action<int, QualitySettings> OnQualityChange
        {
            add
            {
                s_OnQualityChange += value;
            }
            remove
            {
                s_OnQualityChange -= value;
            }
        }
        static AllalorEvent<int, QualitySettings> s_OnQualityChange;

        public static event Action OnFpsSaturationTestBegin
        {
            add
            {
                s_OnFpsSaturationTestBegin += value;
            }
            remove
            {
                s_OnFpsSaturationTestBegin -= value;
            }
        }
        static AllalorEvent s_OnFpsSaturationTestBegin;

        public static event Action<int> OnFpsSaturationTestEnd
        {
            add
            {
                s_OnFpsSaturationTestEnd += value;
            }
            remove
            {
                s_OnFpsSaturationTestEnd -= value;
            }
        }
        static AllalorEvent<int> s_OnFpsSaturationTestEnd;

        #endregion

        #region VirtualFunctions & EventFunctions
        /// <summary>
        /// Runs from the singleton base. m_BaseQuality applies first; registration hands
        /// LoadQuality to ProfileManager, so it has to precede the load that can overwrite
        /// m_CurrentQuality with the saved level.
        /// </summary>
        protected override void Init()
        {
            m_CurrentQuality = m_BaseQuality;

            // Initiate the profile
            ProfileManager.InstanceQuick.Register(SAVE_FILE_NAME, LoadQuality, SaveQuality, ResetQuality, SERIALIZATION_VERSION, false, false);

            // Load the quality settings for this device
            ProfileManager.InstanceQuick.LoadDataFromFile(SAVE_FILE_NAME, false);
        }

        void OnDestroy()
        {
            ProfileManager.InstanceQuick.Unregister(SAVE_FILE_NAME, false);
        }
        #endregion

        #region HelperFunctions

        [ContextMenu("ResetDefaultQuality")]
        void ResetDefaultQuality()
        {
            ForceQuality(m_BaseQuality);
        }

        #region Quality Calibration
        /// <summary>
        /// This function will start the quality calibration of the device, this will adjust the game graphics specs
        /// in order to meet the m_TargetFPS.
        /// </summary>
        public void StartQualityCalibration(bool aForcedCalibration = false)
        {
            // Without force, the saved profile is reloaded first; if a test has already been
            // recorded, its level is reapplied and saved, leftover test objects are destroyed, and
            // both begin and end events fire without any measurement.
            if (!aForcedCalibration)
            {
                ProfileManager.InstanceQuick.LoadDataFromFile(SAVE_FILE_NAME, false);

                if (m_QualityTested)
                {
                    s_OnQualityTestBegin.Invoke();

                    ForceQuality(m_CurrentQuality);
                    Dispose();

                    s_OnQualityTestEnd.Invoke(m_CurrentQuality, m_QualitySettings[m_CurrentQuality]);
                    return;
                }
            }

            StartCoroutine("QualityCalibration_Main");
        }

        public void StopQualityCalibration()
        {
            // Also halts a running FpsSaturator, since both tests run as coroutines started on
            // this behaviour.
            StopAllCoroutines();
            // ResetQuality applies the highest level, clears m_QualityTested and saves;
            // SaveQualitySettings then sets the flag again and saves once more, so the stored
            // profile marks the highest level as tested.
            ResetQuality();
            SaveQualitySettings();
        }

        IEnumerator QualityCalibration_Main()
        {
            s_OnQualityTestBegin.Invoke();

            // Instantiation completes before measurement begins, so the tester's objects are
            // already in the scene when the first frame rate is sampled.
            yield return StartCoroutine("QualityCalibration_Instantiate");
            yield return StartCoroutine("QualityCalibration_FPSOptimizer");

            // Saving sets m_QualityTested, so later non-forced calls reuse this level.
            SaveQualitySettings();
            Dispose();

            s_OnQualityTestEnd.Invoke(m_CurrentQuality, m_QualitySettings[m_CurrentQuality]);
        }

        IEnumerator QualityCalibration_Instantiate()
        {
            float timeToProcess = 0.0f;
            // GenerateObjects reports its processing time through this callback; the value is only
            // logged.
            Action<float> updateTimeProcess = (aTime) => timeToProcess = aTime;

            // The tester is loaded when none is held; Dispose destroys and drops it after each test.
            if(m_CurrentTester as UnityEngine.Object == null)
            {
                yield return m_QualityTestItem.Load();

                GameObject tester = Instantiate(m_QualityTestItem.target) as GameObject;
                // The source is released as soon as its instance exists; the instance lives in
                // m_InstantiatedObjects until Dispose.
                m_QualityTestItem.Dispose();
                m_InstantiatedObjects.Add(tester);

                // If the prefab has no IQualityTester component this is null: generation is
                // skipped, and measurement runs without StartTest and StopTest.
                m_CurrentTester = tester.GetComponent<IQualityTester>();
            }

            if (m_CurrentTester != null)
            {
                yield return this.StartCoroutineAdvanced(m_CurrentTester.GenerateObjects(updateTimeProcess));
                m_Logger.Log("Process time to instantiate : " + timeToProcess);
            }
        }

        IEnumerator QualityCalibration_FPSOptimizer()
        {
            m_CurrentFps = 0.0f;

            // 0 until the first measurement, then +1 to climb while the target is met or -1 to
            // descend while it is missed.
            int qualityDirection = 0;
            ForceQuality_Internal(m_BaseQuality);
            yield return new WaitForSeconds(m_TimeAfterQualityChange);

            // Example with four levels, base 2 and a 60 fps target: 45 fps at level 2 sets
            // direction -1 and steps to 1, where 62 fps meets the target while descending, so
            // level 1 is kept. Had level 2 given 70 fps, direction +1 steps to 3; 50 fps there
            // steps back to 2 and stops, while 65 fps there stops at 3 as the top level.
            while (true)
            {
                if (m_CurrentTester != null)
                {
                    m_CurrentTester.StartTest();
                }

                // Sampling runs between StartTest and StopTest, so only the tester's active phase
                // is measured.
                Coroutine<float> fps = this.StartCoroutine<float>(FpsCalulator(m_TimeForFpsCalculator));
                yield return fps.coroutine;
                m_CurrentFps = fps.Value;

                if (m_CurrentTester != null)
                {
                    m_CurrentTester.StopTest();
                }

                bool targetFpsAttained = m_CurrentFps >= m_TargetFPS;

                m_Logger.Log("Quality test with settings " + m_CurrentQuality + ": fps = " + m_CurrentFps + " target = " + m_TargetFPS);

                if (qualityDirection == 0)
                {
                    qualityDirection = targetFpsAttained ? 1 : -1; // If target fps is attained, test with superior quality settings, else test with lower settings
                }

                // Quality are not optimal
                if (targetFpsAttained && qualityDirection < 0)
                {
                    break;
                }

                // We can't meet the target fps with this device
                if (!targetFpsAttained && qualityDirection > 0)
                {
                    // We haven't meet the target fps, but we go back to quality inferior to what we calculated
                    // since the target fps are rarely attained for superior settings
                    ForceQuality_Internal(m_CurrentQuality - qualityDirection);
                    break;
                }

                // We have reached the lowerst settings and still haven't meet the target fps
                if (   (targetFpsAttained && m_CurrentQuality == m_QualitySettings.Count - 1)
                    || (!targetFpsAttained && m_CurrentQuality == 0))
                {
                    if (targetFpsAttained)
                    {
                        break;
                    }

                    m_Logger.LogWarning("This device can't run the Quality test to the target FPS with the lowest Quality settings.");
                    break;
                }

                // Intermediate levels go through ForceQuality_Internal, which clamps the index and
                // does not save; each step still raises OnQualityChange, so listeners such as
                // MeshQuality reload during calibration.
                ForceQuality_Internal(m_CurrentQuality + qualityDirection);

                yield return new WaitForSeconds(m_TimeAfterQualityChange);
            }

            m_Logger.Log("Quality test complete! Quality setting chosen = " + m_CurrentQuality);
        }
        #endregion

        #region Fps Saturation
        /// <summary>
        /// This function will calculate how many instance of FPSSaturatorItem you can instantiate (depending of aFpsSaturator) so the fps is always under m_TargetFPS
        /// </summary>
        /// <param name="aFpsSaturator">What kind of saturator do we want to use to see how many iteration we can do with target fps</param>
        /// <param name="aForcedCalibration">Do we need to recalibration ?</param>
        public void SaturateFPS(IQualityTester aFpsSaturator = null, bool aForcedCalibration = false)
        {
            SaturateFPS(m_TargetFPS, aFpsSaturator, aForcedCalibration);
        }
        public void SaturateFPS(float a_TargetFPS, IQualityTester aFpsSaturator = null, bool aForcedCalibration = false)
        {
            // Without force, the profile is reloaded, and a stored result other than -1 is
            // reported through the end event without running the test or raising the begin event.
            if (!aForcedCalibration)
            {
                ProfileManager.InstanceQuick.LoadDataFromFile(SAVE_FILE_NAME, false);

                if (m_FpsSaturationResult != -1)
                {
                    s_OnFpsSaturationTestEnd.Invoke(m_FpsSaturationResult);
                    return;
                }
            }

            // A supplied saturator is taken only when none is held; otherwise the held one is
            // reused and the argument is ignored.
            if(aFpsSaturator != null && m_CurrentSaturator == null)
            {
                m_CurrentSaturator = aFpsSaturator;
            }

            // The string form of StartCoroutine passes a_TargetFPS as its single argument.
            StartCoroutine("FpsSaturator", a_TargetFPS);
        }

        IEnumerator FpsSaturator(float a_TargetFPS)
        {
            s_OnFpsSaturationTestBegin.Invoke();

            float processTime = 0.0f;
            Action<float> updateTime = (aTime) => { processTime = aTime; };

            // Force the fps saturation value (the start is minimum instantiation)
            m_FpsSaturationResult = 0;

            // A held saturator that is a destroyed Unity object compares equal to null through
            // UnityEngine.Object's operator, so it counts as absent and a new one is loaded; &&
            // binds before ||.
            if (m_CurrentSaturator == null || m_CurrentSaturator is UnityEngine.Object && m_CurrentSaturator as UnityEngine.Object == null)
            {
                // Load the context (it will be survive for test)
                if (RData.IsNullOrEmpty(m_FPSSaturatorContext) == false)
                {
                    yield return m_FPSSaturatorContext.Load();
                    GameObject context = Instantiate(m_FPSSaturatorContext.target) as GameObject;
                    m_FPSSaturatorContext.Dispose();
                    m_InstantiatedObjects.Add(context);
                }

                // If the saturator was not added throught the script, find it in the prefab
                yield return m_FPSSaturatorItem.Load();
                GameObject tester = (GameObject)Instantiate(m_FPSSaturatorItem.target);
                m_FPSSaturatorItem.Dispose();
                m_InstantiatedObjects.Add(tester);

                m_CurrentSaturator = tester.GetComponent<IQualityTester>();
            }

            Coroutine<float> fps = null;

            // Trace with a 60 fps target: 90 fps raises the count to 1 and generates a round, 70
            // fps raises it to 2 and generates another, and 55 fps ends the loop, leaving 2. The
            // comparison is strict, so exactly 60 fps also stops it.
            while (true)
            {
                fps = this.StartCoroutine<float>(FpsCalulator(m_TimeForFpsCalculator));
                yield return fps.coroutine;
                float currentFps = fps.Value;

                if (currentFps > a_TargetFPS)
                {
                    m_FpsSaturationResult++;
                    yield return this.StartCoroutineAdvanced(m_CurrentSaturator.GenerateObjects(updateTime));
                }
                else
                {
                    break;
                }
            }

            m_Logger.Log("Fps saturation test complete! FPSSaturatorItem generation count = " + m_FpsSaturationResult);

            // The count is saved without touching m_QualityTested, since SaveQuality writes it
            // alongside the quality fields.
            Dispose();
            ProfileManager.InstanceQuick.SaveDataToFile(SAVE_FILE_NAME, false);

            s_OnFpsSaturationTestEnd.Invoke(m_FpsSaturationResult);
        }
        #endregion

        /// <summary>
        /// Counts frames over aTimeToCheck and divides by the real time that passed, so a wait
        /// longer than requested still gives a true rate: 121 frames in 2.02 s is 59.9, rounded to
        /// 60. The final yield carries the result, which callers read through
        /// Coroutine&lt;float&gt;.Value.
        /// </summary>
        IEnumerator FpsCalulator(float aTimeToCheck)
        {
            int frame = Time.frameCount;
            float time = Time.realtimeSinceStartup;

            yield return new WaitForSeconds(aTimeToCheck);
            
            frame = Time.frameCount - frame;
            time = Time.realtimeSinceStartup - time;
            float currentFps = ((float)frame) / time;

            yield return Mathf.Round(currentFps);
        }

        /// <summary>
        /// Destroys every object the tests instantiated; in the editor DestroyImmediate removes
        /// them at once instead of deferring as Destroy does.
        /// </summary>
        void Dispose()
        {
            if(m_InstantiatedObjects != null)
            {
                foreach(var obj in m_InstantiatedObjects)
                {
                    if(Application.isEditor)
                    {
                        DestroyImmediate(obj);
                    }
                    else
                    {
                        Destroy(obj);
                    }
                }

                // The tester and an instantiated saturator go with their objects, so the next test
                // loads new ones even when it starts in this frame.
                var saturator = m_CurrentSaturator as Component;
                if(saturator != null && m_InstantiatedObjects.Contains(saturator.gameObject))
                {
                    m_CurrentSaturator = null;
                }
                m_CurrentTester = null;
                m_InstantiatedObjects.Clear();
            }
        }

        /// <summary>
        /// Ignores out-of-range indexes, and persists the choice through SaveQualitySettings, which
        /// also marks the quality as tested.
        /// </summary>
        public void ForceQuality(int aQuality)
        {
            if (aQuality >= 0 && aQuality < m_QualitySettings.Count)
            {
                ForceQuality_Internal(aQuality);
                SaveQualitySettings();
            }
        }

        void ForceQuality_Internal(int aQuality)
        {
            // Clamps instead of rejecting: with four levels, -1 becomes 0 and 4 becomes 3.
            aQuality = Mathf.Clamp(aQuality, 0, m_QualitySettings.Count - 1);

            m_CurrentQuality = aQuality;

            // With this flag off, only the index changes and listeners are notified; Unity's own
            // quality level is left as it is.
            if (m_ManagerSetUnityQualitySettings)
            {
                UnityEngine.QualitySettings.SetQualityLevel(m_QualitySettings[m_CurrentQuality].GetUnityQualitySettings());
            }

            s_OnQualityChange.Invoke(m_CurrentQuality, m_QualitySettings[m_CurrentQuality]);
        }

        #region Quality Serializer
        void SaveQualitySettings()
        {
            m_QualityTested = true;

            ProfileManager.InstanceQuick.SaveDataToFile(SAVE_FILE_NAME, false);
        }

        void ResetQuality()
        {
            // The last index, the highest level, is applied.
            ForceQuality_Internal(m_QualitySettings.Count - 1);

            m_QualityTested = false;

            // Save the state of the profile
            ProfileManager.InstanceQuick.SaveDataToFile(SAVE_FILE_NAME, false);
        }

        /// <summary>
        /// Writes bool, int, int; LoadQuality must read them in this order.
        /// </summary>
        void SaveQuality(System.IO.BinaryWriter aWriter)
        {
            OptzSerializer<bool>.Write(aWriter, m_QualityTested);
            OptzSerializer<int>.Write(aWriter, m_CurrentQuality);
            OptzSerializer<int>.Write(aWriter, m_FpsSaturationResult);
        }

        void LoadQuality(System.IO.BinaryReader aReader, int aVersion)
        {
            // Version 1 data holds only the flag and the level, so reading such a file leaves
            // m_FpsSaturationResult at its in-memory value.
            if (aVersion >= 1)
            {
                OptzSerializer<bool>.Read(aReader, out m_QualityTested);
                OptzSerializer<int>.Read(aReader, out m_CurrentQuality);
            }

            if(aVersion >= 2)
            {
                OptzSerializer<int>.Read(aReader, out m_FpsSaturationResult);
            }

            // Guards against a saved index beyond the current list; for example, 5 with three
            // settings becomes 2.
            m_CurrentQuality = Mathf.Clamp(m_CurrentQuality, 0, m_QualitySettings.Count - 1);
        }
        #endregion
        #endregion
    }
}
