namespace com.garrarel.entitysystem.prefab
{
    /// <summary>
    /// Blueprint class
    /// </summary>
    public class Blueprint
    {
        /// <summary>
        /// Name of the prefab.
        /// </summary>
        public string prefabName;

        /// <summary>
        /// Id of the template that will be applied to the connect prefab.
        /// </summary>
        public string templateId;
    }
}
