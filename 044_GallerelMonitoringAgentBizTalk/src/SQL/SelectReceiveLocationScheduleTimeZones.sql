-- The time zone of each receive location's schedule and whether it follows daylight saving time
-- (columns of BizTalk Server 2016 and later).
SELECT RL.Name, RL.ScheduleTimeZone, RL.ScheduleAutoAdjustToDaylightSaving
FROM [BizTalkMgmtDb].dbo.adm_ReceiveLocation AS RL
