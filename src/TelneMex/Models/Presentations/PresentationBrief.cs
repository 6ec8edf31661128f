using System;

using UnityEngine;

namespace TelneMex.Models.Presentations
{
    /// <summary>
    /// Name and creation date of a presentation (its brief file).
    /// </summary>
    [Serializable]
    public class PresentationBrief : IUniqueModel<PresentationBrief>
    {
        [SerializeField]
        private string _uniqueIdentifier;

        [SerializeField]
        private string _name;

        [SerializeField]
        private long _creationTicks;

        public IModelFactory<PresentationBrief> ModelFactory { get; set; }

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
            set { _uniqueIdentifier = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime CreationDateTime
        {
            get { return new DateTime(_creationTicks); }
            set { _creationTicks = value.Ticks; }
        }

        /// <summary>
        /// A copy under another identifier, kept by the same factory.
        /// </summary>
        public PresentationBrief Clone(string uid)
        {
            PresentationBrief clone = (PresentationBrief) MemberwiseClone();
            clone.UniqueIdentifier = uid;
            return clone;
        }
    }
}
