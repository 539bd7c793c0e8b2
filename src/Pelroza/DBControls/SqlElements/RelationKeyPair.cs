/*
 * Holds a mutable pair of key names, a left and a right; the constructor sets both and the
 * properties let either be replaced later.
 */
namespace Pelroza.DBControls.SqlElements
{
    internal class RelationKeyPair
    {
        

        private string leftKey = "";
        private string rightKey = "";

        public RelationKeyPair(string leftKey, string rightKey)
        {
            this.leftKey = leftKey;
            this.rightKey = rightKey;
        }

        public string LeftKey
        {
            get { return leftKey; }
            set { leftKey = value; }
        }

        public string RightKey
        {
            get { return rightKey; }
            set { rightKey = value; }
        }
    }
}
