namespace Clients.SailPlay.Extensions
{
    using System;
    using System.Collections.Generic;
    using global::Clients.SailPlay.Enums;
    using Newtonsoft.Json;
    using RestSharp;

    /// <summary>
    /// Adds request parameters only when the value is not null, turning typed values into strings.
    /// </summary>
    public static class RestRequestExtensions
    {
        private const string DateStringFormat = "yyyy-MM-dd";

        /// <summary>
        /// Add a <see cref="RestRequest"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, string value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A null value adds nothing, so the request carries no parameter rather than an empty
            // one.
            if (value == null)
            {
                return request;
            }

            return request.AddParameter(name, value);
        }

        /// <summary>
        /// Add a <see cref="RestRequest"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="valuePair">The key-value pair.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull<TKey>(this RestRequest request, KeyValuePair<TKey, object> valuePair) 
            where TKey : Enum
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The name comes from the enum key. A default pair has a null value, so nothing is
            // added.
            return request.AddParameterIfNotNull(valuePair.Key.GetParamName(), valuePair.Value);
        }

        /// <summary>
        /// Add a <see cref="RestRequest"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, object value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (value == null)
            {
                return request;
            }

            // Each case calls the overload for the matched static type, so this method is not
            // entered again.
            switch (value)
            {
                case string v:
                    {
                        return request.AddParameterIfNotNull(name, v);
                    }

                case DateTime v:
                    {
                        return request.AddParameterIfNotNull(name, v);
                    }

                case DateTimeOffset v:
                    {
                        return request.AddParameterIfNotNull(name, v);
                    }

                case Gender v:
                    {
                        return request.AddParameterIfNotNull(name, v);
                    }

                default:
                    {
                        // Other values are sent as JSON: the int 5 as "5", a string array
                        // {"A","B"} as ["A","B"], and a dictionary as a JSON object.
                        return request.AddParameterIfNotNull(name, JsonConvert.SerializeObject(value));
                    }
            }
        }

        /// <summary>
        /// Add a <see cref="DateTime"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, DateTime value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Only the date part is sent; the time of day is dropped.
            return request.AddParameter(name, value.ToString(DateStringFormat));
        }

        /// <summary>
        /// Add a <see cref="DateTimeOffset"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, DateTimeOffset value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The date is taken in the value's own offset, and the offset itself is dropped.
            return request.AddParameter(name, value.ToString(DateStringFormat));
        }

        /// <summary>
        /// Add a <see cref="Gender"/> parameter if the transferred value is not NULL.
        /// </summary>
        /// <param name="request">The original query.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The original query.</returns>
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, Gender value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // None adds nothing, the same as null. Other values are sent as their numeric value.
            if (value == Gender.None)
            {
                return request;
            }

            return request.AddParameter(name, ((int)value).ToString());
        }
    }
}
