/*
 * Every 30 minutes, fetches the tags of the Visible and Manual categories from
 * ISailPlayUserService and logs their values. The timer is started in the constructor.
 */
using Autofac;
using Awesome.Worker.Base;

using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;

using Resto.Front.Api;

using Serilog;

using System;
using System.Linq;

namespace Plugin.App.Workers
{
    [PrecreationAttribute]
    public class TagsWorker: BaseWorker
    {
        private readonly ISailPlayUserService _sailPlayUserService;

        public TagsWorker(ISailPlayUserService sailPlayUserService, ILogger logger) : base("TagsWorker", TimeSpan.FromMinutes(30), false, logger)
        {
            _sailPlayUserService = sailPlayUserService;

            Start();
        }

        public override void Elapsed()
        {
            TagCategoryName[] tags =
            {
                TagCategoryName.Visible,
                TagCategoryName.Manual
            };

            foreach (var tag in tags)
            {
                // The null-conditional leaves alltags null when the call returns nothing, and the
                // log then records null.
                var alltags = _sailPlayUserService.GetCategoryTags(tag, true)?.Select(x => x.TagValue).ToArray();

                Logger.Information("Updated list of category {CategoryName} tags: {Tags}", Enum.GetName(typeof(TagCategoryName), tag), alltags);
            }
        }
    }
}
