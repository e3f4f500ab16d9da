namespace PELVIREX
{
    /// <summary>
    /// One entry of a settings category: the value's name and which typed list holds it.
    /// </summary>
    public class SettingsOrder
    {
        public string name;
        public Settings.Type type;

        public SettingsOrder(string name, Settings.Type type)
        {
            this.name = name;
            this.type = type;
        }
    }
}
