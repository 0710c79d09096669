/*
 * Base of every DTO class here, supplying a string Id to each.
 */
using System;

namespace Shared.Dto {
    [Serializable]
    public class ModelDto {
        public string Id { get; set; }
    }
}
