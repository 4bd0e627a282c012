/*
 * Wraps one settable string list, which stays null until a caller assigns it.
 */
using System.Collections.Generic;

namespace eClinic
{
    public class ContextMenuList
    {

        public List<string> Liststring { get; set; }

        public ContextMenuList()
        {

        }
    }
}
