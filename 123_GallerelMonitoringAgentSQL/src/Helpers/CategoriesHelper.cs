using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.SQL.Models;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    public static class CategoriesHelper
    {
        /// <summary>
        /// The categories of the Source: each SqlCategoryName constant with the SqlCategoryId of the
        /// same name (SSIS and SPECIFICSSIS have no partner and are left out).
        /// </summary>
        public static List<Category> CreateCategories()
        {
            return typeof(SqlCategoryName).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => Enum.IsDefined(typeof(SqlCategoryId), f.Name))
                .Select(f => new Category { CategoryId = (int)Enum.Parse(typeof(SqlCategoryId), f.Name), Name = (string)f.GetValue(null) })
                .OrderBy(c => c.CategoryId)
                .ToList();
        }
    }
}
