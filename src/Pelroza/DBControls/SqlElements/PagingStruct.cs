/*
 * Holds the paging state of a query. Page size and current page are set at construction. Total
 * pages and total records start at zero and are filled in later through their public setters.
 */
namespace Pelroza.DBControls.SqlElements
{
    /// <summary>
    /// 分页信息
    /// </summary>
    public class PagingStruct
    {
        private int totalPages;
        private long totalRecords;

        /// <summary>
        /// 每页记录数
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        /// <summary>
        /// 当前页
        /// </summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
            set { totalPages = value; }
        }

        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalRecords
        {
            get { return totalRecords; }
            set { totalRecords = value; }
        }

        /// <summary>
        /// These initial values are overwritten by the only constructor, so a caller never sees
        /// them.
        /// </summary>
        private int pageSize = 10;
        private int currentPage = 1;

        /// <summary>
        /// Being internal, it can only be called from this assembly. Neither argument is
        /// range-checked, so a zero or negative page size or page number is stored as given.
        /// </summary>
        internal PagingStruct(int pageSize, int currentPage)
        {
            this.pageSize = pageSize;
            this.currentPage = currentPage;
        }
    }
}
