/*
 * Registers IDGJob with the default Quartz scheduler on a cron trigger and shuts that scheduler
 * down on stop. Both methods resolve the same default scheduler instance.
 */
using System;
using Quartz;
using Quartz.Impl;


namespace BelroZa.WindowsService
{
    public class JobScheduler
    {
        /// <summary>
        /// In Quartz cron syntax this means second 0 of every fifth minute of every hour and day,
        /// so the job fires at :00, :05, :10 and so on.
        /// </summary>
        private const string cron_scheduling_time = "0 0/5 * 1/1 * ? *";
    


        /// <summary>
        /// This is async void, so callers can neither await completion nor catch scheduling
        /// failures.
        /// </summary>
        public static async void Start()
        {
            IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
            await scheduler.Start();

            IJobDetail job = JobBuilder.Create<IDGJob>().Build();

            ITrigger trigger = TriggerBuilder.Create()
                                             .WithIdentity("IDGJob", "IDG")
                                             .WithCronSchedule(cron_scheduling_time)
                                             .StartAt(DateTime.UtcNow) 
                                             .WithPriority(1)
                                             .Build();

            await scheduler.ScheduleJob(job, trigger);
        }


        public static async void Stop()
        {
            IScheduler scheduler = await StdSchedulerFactory.GetDefaultScheduler();
            await scheduler.Shutdown();
        }

    }
}
