/*
 * Wrapper for the DocChoise list that LinkVerViewModel.FromBag loads.
 */
using System.Collections.Generic;

namespace MiviVan.ObjectModel
{
    public class LinkVerBag
    {
        public List<DocChoise> Items { get; set; }
    }
}
