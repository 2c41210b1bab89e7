-- Writes one row to the Project Cost error log of the system database.
set nocount on;

insert into [DYNAMICS].dbo.pc00990 (zDate, zUserID, zCategory, zErrorValue, zAssemblyFileVersion, zAssemblyReleaseDate, zErrorMessage)
values (getdate(), isnull(@UserID, ''), isnull(@Category, ''), @ErrorValue, isnull(@AssemblyFileVersion, ''), isnull(@AssemblyReleaseDate, ''), isnull(@ErrorMessage, ''));
