namespace Elnerex.Wildcat.RestClient.Sellario
{
    using IO.Log;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Represents a Sellario project.
    /// </summary>
    public class SellarioProjectData
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SellarioProjectData"/> class.
        /// </summary>
        /// <param name="jObject">The project data in JSON format to use to create
        /// the project.</param>
        internal SellarioProjectData(JObject jObject)
        {
            // The explicit casts throw if "id" or "active" is missing or null. Name and Path may
            // be null.
            Name = (string)jObject["name"];
            Path = (string)jObject["path"];
            Id = (int)jObject["id"];
            IsActive = (bool)jObject["active"];
        }

        /// <summary>
        /// Gets the project's display name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the path to the project that depicts its location
        /// within the project hierarchy.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the project's Id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the project is active.
        /// </summary>
        public bool IsActive { get; private set; }
    }
}
