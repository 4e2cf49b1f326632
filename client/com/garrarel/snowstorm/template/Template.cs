namespace com.garrarel.snowstorm.template
{
    /// <summary>
    /// Base class of templates; a component with a property of a Template subclass is a template
    /// component.
    /// </summary>
    public class Template
    {
    }
}
