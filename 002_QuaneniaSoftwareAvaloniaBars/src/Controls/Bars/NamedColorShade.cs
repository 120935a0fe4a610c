using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    /// <summary>
    /// Represents an object that can provide a named color shade from a main color.
    /// </summary>
    public class NamedColorShade {
        private Color color;
        private string name;
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedColorShade"/> class using the given arguments.
        /// </summary>
        public NamedColorShade(Color color, string name) {
            // Neither argument is checked, so name may be null; assignment goes through the
            // properties, and both values stay settable afterwards.
            this.Color = color;
            this.Name = name;
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color {
            get => color;
            set {
                color = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get => name;
            set {
                name = value;
            }
        }
    }
}
