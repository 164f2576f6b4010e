-- The competition database tables and columns that the tablet reads and writes, in their plainest
-- form. The manager program creates the real database; this one is for local runs and tests.
CREATE TABLE Competition (Name text, Venue text, CompetitionDate text);
CREATE TABLE TSVersion (Version text);                 -- e.g. 80.03.05
CREATE TABLE Settings (Name text, IValue integer);     -- e.g. DMTOneSkill
CREATE TABLE Classes (ClassID integer PRIMARY KEY, Class text, Discipline text, Skills text);
CREATE TABLE Entrants (ID integer PRIMARY KEY, Name text, Club text, Grade text, Gender text, AgeGroup text,
    ClassID integer REFERENCES Classes, Label text);
-- Status and StatusJ1..StatusJ8 hold words such as NoConnect, NoScore, ScoreOK and Approved.
CREATE TABLE PanelStatus (Panel integer, Entrant integer, Round integer, Concurrent text DEFAULT 'No',
    Status text DEFAULT '', StatusJ1 text DEFAULT 'NoConnect', StatusJ2 text DEFAULT 'NoConnect',
    StatusJ3 text DEFAULT 'NoConnect', StatusJ4 text DEFAULT 'NoConnect', StatusJ5 text DEFAULT 'NoConnect',
    StatusJ6 text DEFAULT 'NoConnect', StatusJ7 text DEFAULT 'NoConnect', StatusJ8 text DEFAULT 'NoConnect',
    TStamp timestamp);
CREATE TABLE Panels (Panel integer PRIMARY KEY, BindJ1 text, BindJ2 text, BindJ3 text, BindJ4 text,
    BindJ5 text, BindJ6 text, BindJ7 text, BindJ8 text);
-- Entrant is stored negated for a judge's saved scores; D1..D11 are deductions in tenths, -1 blank.
CREATE TABLE Scores (Panel integer, Judge integer, Entrant integer, Round integer,
    D1 integer, D2 integer, D3 integer, D4 integer, D5 integer, D6 integer, D7 integer, D8 integer,
    D9 integer, D10 integer, D11 integer);
