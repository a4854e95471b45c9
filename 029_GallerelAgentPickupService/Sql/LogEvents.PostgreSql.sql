-- The table the PostgreSQL log source reads (public."LogEvents"): one log event as JSON a row, read in
-- ("Created", "Id") order; rows the Log API took are deleted, rows it refused are marked ValidationFailed.
CREATE TABLE IF NOT EXISTS public."LogEvents" (
    "Id" bigint GENERATED ALWAYS AS IDENTITY PRIMARY KEY,
    "Created" timestamptz NOT NULL DEFAULT now(),
    "LogEvent" text NOT NULL,
    "ValidationFailed" boolean NOT NULL DEFAULT false,
    "ValidationFailedText" text NULL
);
