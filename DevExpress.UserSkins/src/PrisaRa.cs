/*
 * Returns a fixed pair of strings through a read-only property.
 */
namespace DevExpress.UserSkins {
    public class PrisaRa {
        public PrisaRa() { }

        public string[] SkinInfo {
            get {
                // Built fresh on each read, so edits by a caller don't carry over.
                return new string[] { "PrisaRa", "prisara." };
            }
        }
    }
}
