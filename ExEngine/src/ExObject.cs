/*
 * Gives each object a name and an id taken from one static counter shared by all three
 * constructors.
 */
namespace ExEngine
{
    public class ExObject
    {
        protected static uint nextId = 0;

        /// <summary>
        /// Name of the object
        /// </summary>
        protected string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Id of the object
        /// </summary>
        protected uint id;

        public uint Id
        {
            get { return id; }
        }

        public ExObject()
        {
            id = nextId++;
            // The default name appends the id, e.g. id 3 gives "ExObject3".
            name = "ExObject" + id;
        }


        public ExObject(string name)
        {
            id = nextId++;
            this.name = name;
        }

        public ExObject(ExObject existingInstance)
        {
            id = nextId++;
            // A copy gets a new id, not the source's; "Box" copied as id 7 becomes "Box7".
            this.name = existingInstance.name + id;
        }
    }
}
