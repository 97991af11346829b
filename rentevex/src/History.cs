/*
 * One navigation step: the category object shown, its page (1 unless given) and the object
 * selected on it.
 */
namespace rentevex
{
    public class History
    {
        public int page = 1;
        public CategoryObject cob = null;
        public CategoryObject selected = null;

        public History(CategoryObject co, int page, CategoryObject selected)
        {
            this.page = page;
            this.cob = co;
            this.selected = selected;
        }
    }
}
