#!/bin/sh
# Run by the deployment script ConfigureJobRunAtDeployment declares: starts one execution of the Container Apps Job
# JOB_ID, waits up to WAIT_SECONDS for it to finish, and reports its name as the executionName output.
set -eu

execution=$(az containerapp job start --ids "$JOB_ID" --query name --output tsv)
echo "Started execution $execution of $JOB_ID"

elapsed=0
while :; do
  status=$(az containerapp job execution show --ids "$JOB_ID" --job-execution-name "$execution" --query properties.status --output tsv)
  case "$status" in
    Succeeded) break ;;
    Failed|Stopped|Degraded) echo "Execution $execution ended as $status" >&2; exit 1 ;;
  esac
  if [ "$elapsed" -ge "$WAIT_SECONDS" ]; then
    echo "Execution $execution still $status after $WAIT_SECONDS seconds" >&2
    exit 1
  fi
  sleep 10
  elapsed=$((elapsed + 10))
done

echo "Execution $execution succeeded"
printf '{"executionName":"%s"}' "$execution" > "$AZ_SCRIPTS_OUTPUT_PATH"
