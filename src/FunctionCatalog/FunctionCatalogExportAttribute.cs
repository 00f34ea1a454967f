/*
 * Declares an attribute that has no properties or arguments, so it can only serve as a plain
 * marker on code.
 */
using System;

namespace Talvitra.FunctionCatalog
{
    public class FunctionCatalogExportAttribute : Attribute
    {
        public FunctionCatalogExportAttribute()
        {
            
        }
    }
}
