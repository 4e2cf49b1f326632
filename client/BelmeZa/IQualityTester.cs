using System;
using System.Collections;

namespace BelmeZa
{
    /// <summary>
    /// Interface every quality test should inherit from
    /// </summary>
    public interface IQualityTester
    {
        /// <summary>
        /// Reports processing time through the callback. Callers only log it.
        /// </summary>
        IEnumerator GenerateObjects(Action<float> aTimeToProcess);

        /// <summary>
        /// Calibration brackets each FPS measurement with StartTest and StopTest.
        /// </summary>
        void StartTest();

        void StopTest();
    }
}
