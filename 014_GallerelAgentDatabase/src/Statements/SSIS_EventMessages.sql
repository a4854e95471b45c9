-- Messages of @operation_id, in order, page @page of @numberOfItems.
SELECT m.[event_message_id], m.[message_type], m.[operation_id], m.[message_time], m.[message_source_name], m.[message],
  m.[subcomponent_name], m.[execution_path], m.[message_code]
FROM [SSISDB].[catalog].[event_messages] m
WHERE m.[operation_id] = @operation_id
ORDER BY m.[event_message_id]
OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY
