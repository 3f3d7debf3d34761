using System.Windows.Media;

namespace LogGrok.Settings
{
    /// <summary>
    /// Part of view model. Represents complete color.
    /// </summary>
    public class ColorViewModel
    {
        /// <summary>
        /// Immutable pair; the name is what the user sees, the Color is what gets written back to
        /// the rule.
        /// </summary>
        private readonly string _name;
        private readonly Color _color;

        public ColorViewModel(string name, Color color)
        {
            _name = name;
            _color = color;
        }

        /// <summary>
        ///  Human readable name of color
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// value  of color. Can be got through ToString
        /// </summary>
        public Color Color { get { return _color; } }
    }
}
