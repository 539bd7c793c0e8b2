namespace Pelroza.DBControls.SqlElements.Expressions
{
    /// <summary>
    /// like expression mode
    /// </summary>
    public enum LikeExpressionMode
    {
        /// <summary>
        /// Both (3) equals Rigth (1) plus Left (2). There is no zero member, so a default value
        /// matches none of them.
        /// </summary>
        Rigth=1,//like value%
        Left=2,//like %value
        Both=3,//like %value%
    }
}
