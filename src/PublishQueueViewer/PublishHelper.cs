/*
 * Lists the items in a source database's publish queue whose publishing would change a target
 * database, giving one entry per item and language. GetPublishingItems reads the queued IDs for a
 * date range. GetPublishableItem then compares, for each language, the valid version with what the
 * target holds, using the two databases fixed at construction.
 */
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using System;
using System.Collections;

namespace Sitecore.ZALLEVIO.Samples.PublishQueueViewer
{
    public class PublishHelper
    {
        private Database source;
        private Database target;

        public PublishHelper(Database source, Database target)
        {
            this.source = source;
            this.target = target;
        }

        /// <summary>
        /// Returns null rather than an empty array when the queue gives no ID list. An ID queued
        /// once can appear once per source language: an item with changes in two languages yields
        /// two entries.
        /// </summary>
        public Item[] GetPublishingItems(DateTime from, DateTime to)
        {
            IDList ids = source.DataManager.GetPublishQueue(from, to);
            ArrayList items;

            if (ids != null)
            {
                items = new ArrayList(ids.Count);
            }
            else
            {
                return null;
            }

            for (int i = 0; i < ids.Count; i++)
            {
                Item item;

                foreach (Language language in source.Languages)
                {
                    if ((item = GetPublishableItem(source.Items[ids[i]], language, to)) != null)
                    {
                        items.Add(item);
                    }
                }
            }

            return (Item[]) items.ToArray(typeof(Item));
        }

        /// <summary>
        /// Returns the version valid at `to` when the target lacks the item in that language or
        /// holds a different revision. Returns null when no version is valid or the revisions
        /// match.
        /// </summary>
        public Item GetPublishableItem(Item item, Language language, DateTime to)
        {
            if (item == null)
            {
                return null;
            }

            item = source.Items[item.ID, language];
            Item latestVersion = item.Publishing.GetValidVersion(to, true);
            Item targetItem = target.Items[item.ID, language];

            if (targetItem == null)
            {
                return latestVersion;
            }

            if (latestVersion == null)
            {
                return null;
            }

            if (latestVersion.Statistics.Revision != targetItem.Statistics.Revision)
            {
                return latestVersion;
            }

            return null;
        }
    }
}
