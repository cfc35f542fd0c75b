/*
 * Wraps one page of a paged JSON result. It holds the items of type T in Content, plus page
 * counts, size, index, sort text and first and last markers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace DipendenteAppCross.Core.Models
{
    public class Paginatore<T>
    {
        [JsonProperty("content")]
        public List<T> Content { get; set; }
        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }
        /// <summary>
        /// Total reads the key totalElements, not total.
        /// </summary>
        [JsonProperty("totalElements")]
        public int Total { get; set; }
        [JsonProperty("last")]
        public Boolean Last { get; set; }
        [JsonProperty("size")]
        public int Size { get; set; }
        [JsonProperty("number")]
        public int Number { get; set; }
        [JsonProperty("sort")]
        public String Sort { get; set; }
        [JsonProperty("first")]
        public Boolean First { get; set; }
        [JsonProperty("numberOfElements")]
        public int NumberOfElements { get; set; }
    }
}
