/*
 * Defines error body shapes. RootObject pairs a message with a ModelState string list.
 * BadRequestModel exposes only message publicly, because its nested modelState class and that
 * class's list are private.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace service.Infrastructure
{
    class ErrorModels
    {
        public class ModelState
        {
            public List<string> __invalid_name__ { get; set; }
        }

        public class RootObject
        {
            public string message { get; set; }
            public ErrorModels.ModelState modelState { get; set; }
        }

        public class BadRequestModel
        {
            public string message { get; set; }

            [JsonArray]
            class modelState
            {
                List<string> value { get; set; }
            }
        }
    }
}
