1.2.0;
CONTINUE;
{
    NORMAL, 1, app.exe, app.exe, 1.2.0;
    NORMAL, 2, data/settings.txt, data/settings.txt, 1.0.0;
    NORMAL, 3, data/img/logo.txt, data/img/logo.txt, 1.1.0;
    DELETE, 4, old.txt, 1.0.0;
}
