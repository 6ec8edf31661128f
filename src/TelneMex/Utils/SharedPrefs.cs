/*
 * Holds one static Hashtable that any code can read and write by key.
 */
using System.Collections;

namespace TelneMex.Utils
{
    public static class SharedPrefs
    {
        #region Properties
        public static readonly Hashtable Preferences = new Hashtable();
        #endregion Properties
    }
}
